using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto
{
    /// <summary>
    /// 提案名稱回應模型
    /// </summary>
    public class ProposalNameResponseDto
    {
        /// <summary>
        /// 生成的提案名稱
        /// </summary>
        [Required]
        public string ProposalName { get; set; } = string.Empty;
    }
}
