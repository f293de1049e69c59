using MessagePack;
using Orleans;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// Code the model ran, with its output, error output, exit code and run time.
/// </summary>
[MessagePackObject]
[GenerateSerializer]
[Alias("PCode.Models.CodeExecutionBlock")]
public class CodeExecutionBlock : MessageContentBlock
{
    [Id(4)] [Key("code")] public string Code { get; set; } = "";
    [Id(5)] [Key("language")] public string? Language { get; set; }
    [Id(6)] [Key("output")] public string? Output { get; set; }
    [Id(7)] [Key("errorOutput")] public string? ErrorOutput { get; set; }
    [Id(8)] [Key("exitCode")] public int? ExitCode { get; set; }
    [Id(9)] [Key("executionTimeMs")] public long? ExecutionTimeMs { get; set; }

    protected override ContentBlockType GetBlockType() => ContentBlockType.CodeExecution;
}
