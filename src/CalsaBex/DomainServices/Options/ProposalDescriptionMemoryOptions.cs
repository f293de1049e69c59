/*
 * Options shape for the ProposalDescriptionMemory configuration section, holding one root path.
 */
namespace CalsaBex.DomainServices.Options;

public class ProposalDescriptionMemoryOptions
{
    public const string SectionName = "ProposalDescriptionMemory";
    public string RootPath { get; set; }
}
