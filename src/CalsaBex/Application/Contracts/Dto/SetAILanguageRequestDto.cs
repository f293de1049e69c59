namespace CalsaBex.Application.Contracts.Dto
{
    /// <summary>
    /// 设置 AI 语言请求 DTO
    /// </summary>
    public class SetAILanguageRequestDto
    {
        /// <summary>
        /// 语言代码
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// 当前界面语言
        /// </summary>
        public string CurrentInterfaceLanguage { get; set; }
    }
}
