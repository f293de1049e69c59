namespace CalsaBex.Application.Contracts.Dto
{
    /// <summary>
    /// AI 语言响应 DTO
    /// </summary>
    public class AILanguageResponseDto
    {
        /// <summary>
        /// 语言代码
        /// </summary>
        public string Language { get; set; }
        
        /// <summary>
        /// 是否设置成功
        /// </summary>
        public bool Success { get; set; }
    }
}
