/*
 * Produces downloadable exports of one session's conversation. ExportAsync reads a session
 * snapshot from the session grain, loads the stored messages, and narrows them to the visible
 * history for the session type. It then builds a SessionExportDto whose optional session fields
 * are gated by metadata scope flags, and renders that DTO either as Markdown or as indented
 * camelCase JSON inside a file DTO. ExportTextAsync shares the snapshot and filtering steps but
 * renders only user and assistant text. A session-not-found error becomes a null result, and every
 * rendering helper is static, so the injected services are the only shared state.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Volo.Abp;

namespace CalsaBex.Application.Services;

[AutoConstructor]
public partial class SessionExportService : ISessionExportService
{
    /// <summary>
    /// Besides indentation and camelCase, WhenWritingNull is what makes scope-excluded fields
    /// disappear from the JSON. BuildExportAsync sets those fields to null, so they are dropped
    /// rather than written as explicit nulls. Enums are written by name.
    /// </summary>
    private static readonly JsonSerializerOptions ExportJsonSerializerOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters =
        {
            new JsonStringEnumConverter()
        }
    };

    private readonly IGrainFactory _grainFactory;
    /// <summary>
    /// Consulted only to fill IsMonoSpecs, and only when the Project scope is selected.
    /// </summary>
    private readonly IMonoSpecsService _monoSpecsService;
    /// <summary>
    /// Both export paths load their messages through this service before filtering them by session
    /// type.
    /// </summary>
    private readonly IStructuredMessageDomainService _structuredMessageDomainService;
    private readonly ILogger<SessionExportService> _logger;

    /// <summary>
    /// Returns null when the session cannot be found. Any format other than Markdown falls through
    /// to JSON, both for the content and for the file extension and media type.
    /// </summary>
    public async Task<SessionExportFileDto?> ExportAsync(
        SessionId sessionId,
        SessionExportFormat format,
        SessionExportMetadataScope metadataScope = SessionExportMetadataScope.Project
            | SessionExportMetadataScope.Paths
            | SessionExportMetadataScope.Prompt
            | SessionExportMetadataScope.Runtime
            | SessionExportMetadataScope.Bindings
            | SessionExportMetadataScope.ExtensionMetadata)
    {
        // The snapshot is fetched first because its Type drives the history filter, and a null
        // result stops the call before any messages are loaded.
        var snapshot = await TryGetSessionSnapshotAsync(sessionId);
        if (snapshot == null)
        {
            return null;
        }

        var messages = await _structuredMessageDomainService.GetSessionMessagesAsync(sessionId);
        // Everything after this line, both the DTO and the rendering, sees only the messages this
        // filter keeps.
        var visibleMessages = HistoricalMessageFilter.SelectVisibleHistory(snapshot.Type, messages);
        // A single UtcNow value is captured here, so the ExportedAt field and the date in the file
        // name always agree.
        var export = await BuildExportAsync(snapshot, visibleMessages, DateTime.UtcNow, metadataScope);

        var content = format == SessionExportFormat.Markdown
            ? RenderMarkdown(export)
            : JsonSerializer.Serialize(export, ExportJsonSerializerOptions);

        // The structured Export object is returned alongside the rendered Content, so callers can
        // use either one.
        return new SessionExportFileDto
        {
            Format = format,
            FileName = BuildFileName(export.Session.Code, export.ExportedAt, format),
            MediaType = ResolveMediaType(format),
            Content = content,
            Export = export
        };
    }

    /// <summary>
    /// Shares the lookup and visibility filter with ExportAsync but returns a plain conversation
    /// transcript. An unknown session still yields null.
    /// </summary>
    public async Task<string?> ExportTextAsync(
        SessionId sessionId,
        SessionExportMetadataScope metadataScope = SessionExportMetadataScope.Project
            | SessionExportMetadataScope.Paths
            | SessionExportMetadataScope.Prompt
            | SessionExportMetadataScope.Runtime
            | SessionExportMetadataScope.Bindings
            | SessionExportMetadataScope.ExtensionMetadata)
    {
        var snapshot = await TryGetSessionSnapshotAsync(sessionId);
        if (snapshot == null)
        {
            return null;
        }

        var messages = await _structuredMessageDomainService.GetSessionMessagesAsync(sessionId);
        var visibleMessages = HistoricalMessageFilter.SelectVisibleHistory(snapshot.Type, messages);
        return RenderTextOnlyMarkdown(visibleMessages);
    }

    /// <summary>
    /// Only a BusinessException carrying the session-not-found code is turned into null. Any other
    /// BusinessException, and any other exception, propagates to the caller.
    /// </summary>
    private async Task<SessionResponseDto?> TryGetSessionSnapshotAsync(SessionId sessionId)
    {
        try
        {
            var sessionGrain = _grainFactory.GetSessionGrain(sessionId);
            return await sessionGrain.GetSessionResponseAsync();
        }
        catch (BusinessException exception) when (exception.Code == "PCode.Session.NotFound")
        {
            _logger.LogInformation("Session export requested for unknown session {SessionId}", sessionId);
            return null;
        }
    }

    /// <summary>
    /// Copies the snapshot into the export DTO. Fields outside the selected scopes become null.
    /// SessionId, Title, Code, Type and Status are always kept. Each message keeps the order it had
    /// in the filtered list.
    /// </summary>
    private async Task<SessionExportDto> BuildExportAsync(
        SessionResponseDto snapshot,
        IReadOnlyList<SessionMessage> messages,
        DateTime exportedAt,
        SessionExportMetadataScope metadataScope)
    {
        // The config lookup runs only when Project is selected. It reads snapshot.ProjectPath even
        // when Paths is not selected, so the path itself can stay out of the export while
        // still deciding IsMonoSpecs.
        var isMonoSpecs = IncludesScope(metadataScope, SessionExportMetadataScope.Project)
            ? await ResolveProjectMonoSpecsFlagAsync(snapshot.ProjectPath)
            : null;

        // Example: with scope Project|Runtime, ProjectId, ProjectName, IsMonoSpecs, IsActive and
        // LastActiveAt are filled. ProjectPath, WorkingDirectory, Description, ChiefComplaint,
        // ProposalName, Metadata and all executor and hero bindings are left null.
        var export = new SessionExportDto
        {
            ExportedAt = exportedAt,
            Session = new SessionExportSessionDto
            {
                SessionId = snapshot.SessionId,
                Title = snapshot.Title,
                Description = IncludesScope(metadataScope, SessionExportMetadataScope.Prompt) ? snapshot.Description : null,
                ChiefComplaint = IncludesScope(metadataScope, SessionExportMetadataScope.Prompt) ? snapshot.ChiefComplaint : null,
                Code = snapshot.Code,
                Type = snapshot.Type,
                Status = snapshot.Status,
                IsActive = IncludesScope(metadataScope, SessionExportMetadataScope.Runtime) ? snapshot.IsActive : null,
                LastActiveAt = IncludesScope(metadataScope, SessionExportMetadataScope.Runtime) ? snapshot.LastActiveAt : null,
                ProjectId = IncludesScope(metadataScope, SessionExportMetadataScope.Project) ? snapshot.ProjectId : null,
                ProjectName = IncludesScope(metadataScope, SessionExportMetadataScope.Project) ? snapshot.ProjectName : null,
                ProjectPath = IncludesScope(metadataScope, SessionExportMetadataScope.Paths) ? snapshot.ProjectPath : null,
                IsMonoSpecs = isMonoSpecs,
                ProposalName = IncludesScope(metadataScope, SessionExportMetadataScope.Prompt) ? snapshot.ProposalName : null,
                WorkingDirectory = IncludesScope(metadataScope, SessionExportMetadataScope.Paths) ? snapshot.WorkingDirectory : null,
                Metadata = IncludesScope(metadataScope, SessionExportMetadataScope.ExtensionMetadata) ? snapshot.Metadata : null,
                ChatExecutorType = IncludesScope(metadataScope, SessionExportMetadataScope.Bindings) ? snapshot.ChatExecutorType : null,
                ChatHero = IncludesScope(metadataScope, SessionExportMetadataScope.Bindings) ? snapshot.ChatHero : null,
                StageExecutorMap = IncludesScope(metadataScope, SessionExportMetadataScope.Bindings) ? snapshot.StageExecutorMap : null,
                StageHeroSelectionMap = IncludesScope(metadataScope, SessionExportMetadataScope.Bindings) ? snapshot.StageHeroSelectionMap : null
            },
            Messages = messages.Select(message => new SessionExportMessageDto
            {
                Id = message.Id,
                SessionId = message.SessionId,
                Type = message.Type,
                Mode = message.Mode,
                IsResultMessage = message.IsResultMessage,
                Timestamp = message.Timestamp,
                CreationTime = message.CreationTime,
                ContentBlocks = FilterVisibleExportBlocks(message)
                    .OrderBy(block => block.Order)
                    .ToList(),
                Model = message.Model,
                Provider = message.Provider,
                StructuredMetadataJson = message.StructuredMetadataJson,
                HeroSnapshot = MessagePayloadMapper.ReadHeroSnapshot(message)
            }).ToList()
        };

        // Message-level fields such as Model, Provider and StructuredMetadataJson are not gated by
        // any scope. Only content blocks are filtered, by FilterVisibleExportBlocks.
        return export;
    }

    /// <summary>
    /// Yields null when the project path is blank, false when the config is missing or invalid, and
    /// the config's flag otherwise. Any other exception from the config service propagates and
    /// fails the whole export.
    /// </summary>
    private async Task<bool?> ResolveProjectMonoSpecsFlagAsync(string? projectPath)
    {
        if (string.IsNullOrWhiteSpace(projectPath))
        {
            return null;
        }

        try
        {
            var config = await _monoSpecsService.GetConfigAsync(projectPath);
            return config.IsMonoSpecs;
        }
        catch (MonoSpecsConfigNotFoundException)
        {
            return false;
        }
        catch (MonoSpecsConfigInvalidException exception)
        {
            // An invalid config is logged and then treated the same as a missing one, so it does
            // not stop the export.
            _logger.LogWarning(
                exception,
                "Invalid MonoSpecs configuration while exporting session project {ProjectPath}",
                projectPath);
            return false;
        }
    }

    /// <summary>
    /// Lazily filters one message's blocks. The caller orders and materialises the result.
    /// </summary>
    private static IEnumerable<MessageContentBlock> FilterVisibleExportBlocks(SessionMessage message)
    {
        return message.ContentBlocks.Where(block => !ShouldOmitFromExport(message, block));
    }

    /// <summary>
    /// Only thinking blocks are ever omitted, and only when the message provider is recognised by
    /// IsHermesProvider. Thinking blocks from other providers stay in both the JSON and the
    /// Markdown output.
    /// </summary>
    private static bool ShouldOmitFromExport(SessionMessage message, MessageContentBlock block)
    {
        return block is ThinkingContentBlock && IsHermesProvider(message.Provider);
    }

    /// <summary>
    /// Case-insensitive substring match: "Hermes-Local" and "my-hermes" both match, while null,
    /// empty or whitespace never do.
    /// </summary>
    private static bool IsHermesProvider(string? provider)
    {
        return !string.IsNullOrWhiteSpace(provider)
            && provider.Contains("hermes", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Example: session code 42 exported as Markdown gives "session-42-" followed by the yyyy-MM-dd
    /// export day and ".md". Two exports of the same session on the same UTC day therefore share a
    /// file name.
    /// </summary>
    private static string BuildFileName(int sessionCode, DateTime exportedAt, SessionExportFormat format)
    {
        var extension = format == SessionExportFormat.Markdown ? "md" : "json";
        return $"session-{sessionCode}-{exportedAt:yyyy-MM-dd}.{extension}";
    }

    private static string ResolveMediaType(SessionExportFormat format)
    {
        return format == SessionExportFormat.Markdown
            ? "text/markdown; charset=utf-8"
            : "application/json; charset=utf-8";
    }

    /// <summary>
    /// True only when every bit of scope is set in selectedScope. Example: with selected =
    /// Project|Paths, Project gives true and Prompt gives false.
    /// </summary>
    private static bool IncludesScope(
        SessionExportMetadataScope selectedScope,
        SessionExportMetadataScope scope)
    {
        return (selectedScope & scope) == scope;
    }

    /// <summary>
    /// Optional header lines appear only when a value is present. Because excluded scopes were
    /// nulled in BuildExportAsync, this also keeps out-of-scope metadata out of the Markdown.
    /// </summary>
    private static string RenderMarkdown(SessionExportDto export)
    {
        var builder = new StringBuilder();
        builder.AppendLine("# Session Export");
        builder.AppendLine();
        builder.AppendLine($"- Exported At: {FormatTimestamp(export.ExportedAt)}");
        // A blank title is rendered as "N/A" so the header line never ends with a dangling space.
        builder.AppendLine($"- Session: #{export.Session.Code} {FallbackText(export.Session.Title)}");
        builder.AppendLine($"- Session ID: {export.Session.SessionId}");
        builder.AppendLine($"- Type: {export.Session.Type}");
        builder.AppendLine($"- Status: {export.Session.Status}");

        if (!string.IsNullOrWhiteSpace(export.Session.ProjectName))
        {
            builder.AppendLine($"- Project: {export.Session.ProjectName}");
        }

        if (!string.IsNullOrWhiteSpace(export.Session.ProjectPath))
        {
            builder.AppendLine($"- Project Path: {export.Session.ProjectPath}");
        }

        if (export.Session.IsActive.HasValue)
        {
            builder.AppendLine($"- Active: {export.Session.IsActive.Value}");
        }

        if (export.Session.LastActiveAt.HasValue)
        {
            builder.AppendLine($"- Last Active At: {FormatTimestamp(export.Session.LastActiveAt.Value)}");
        }

        if (!string.IsNullOrWhiteSpace(export.Session.ProposalName))
        {
            builder.AppendLine($"- Proposal Name: {export.Session.ProposalName}");
        }

        if (!string.IsNullOrWhiteSpace(export.Session.WorkingDirectory))
        {
            builder.AppendLine($"- Working Directory: {export.Session.WorkingDirectory}");
        }

        if (export.Session.ChatExecutorType.HasValue)
        {
            builder.AppendLine($"- Chat Executor: {export.Session.ChatExecutorType.Value}");
        }

        if (export.Session.ChatHero != null)
        {
            builder.AppendLine($"- Chat Hero: {FallbackText(export.Session.ChatHero.Name)} ({FallbackText(export.Session.ChatHero.HeroId)})");
        }

        // Metadata is fenced as json when it begins with "{" or "[", and as text otherwise.
        if (!string.IsNullOrWhiteSpace(export.Session.Metadata))
        {
            builder.AppendLine();
            builder.AppendLine("## Session Metadata");
            builder.AppendLine();
            AppendFencedBlock(builder, LooksLikeJson(export.Session.Metadata) ? "json" : "text", export.Session.Metadata!);
        }

        builder.AppendLine();
        builder.AppendLine("## Transcript");

        // An empty transcript gets an explanatory line and returns early, so no message loop runs.
        if (export.Messages.Count == 0)
        {
            builder.AppendLine();
            builder.AppendLine("_No visible messages were available for this session._");
            // TrimEnd removes the trailing newline left by AppendLine, on this path as well as the
            // normal one.
            return builder.ToString().TrimEnd();
        }

        foreach (var message in export.Messages)
        {
            builder.AppendLine();
            // Each message heading combines its UTC timestamp with a speaker label, which includes
            // the hero name for assistant messages.
            builder.AppendLine($"### {FormatTimestamp(message.Timestamp)} {ResolveSpeakerLabel(message)}");

            // The italic provider/model line is written only when at least one of the two is
            // present. When both exist they are joined with a bullet.
            if (!string.IsNullOrWhiteSpace(message.Provider) || !string.IsNullOrWhiteSpace(message.Model))
            {
                var providerLine = new List<string>();
                if (!string.IsNullOrWhiteSpace(message.Provider))
                {
                    providerLine.Add($"Provider: {message.Provider}");
                }

                if (!string.IsNullOrWhiteSpace(message.Model))
                {
                    providerLine.Add($"Model: {message.Model}");
                }

                builder.AppendLine();
                builder.AppendLine($"_{string.Join(" • ", providerLine)}_");
            }

            // Blocks were already ordered in BuildExportAsync. Ordering again keeps this renderer
            // correct for any export DTO passed in.
            foreach (var block in message.ContentBlocks.OrderBy(block => block.Order))
            {
                AppendContentBlock(builder, block);
            }
        }

        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Keeps only User and Assistant messages and sorts them by Timestamp, with CreationTime
    /// breaking ties. Only non-blank text blocks are written.
    /// </summary>
    private static string RenderTextOnlyMarkdown(IReadOnlyList<SessionMessage> messages)
    {
        var builder = new StringBuilder();
        builder.AppendLine("# Conversation");

        var orderedMessages = messages
            .Where(message => message.Type is MessageType.User or MessageType.Assistant)
            .OrderBy(message => message.Timestamp)
            .ThenBy(message => message.CreationTime)
            .ToList();

        // Provider and model are each taken from the first message that has a non-blank value. The
        // two lookups are independent, so they may come from different messages.
        var provider = orderedMessages
            .Select(message => message.Provider)
            .FirstOrDefault(provider => !string.IsNullOrWhiteSpace(provider));
        var model = orderedMessages
            .Select(message => message.Model)
            .FirstOrDefault(model => !string.IsNullOrWhiteSpace(model));

        if (!string.IsNullOrWhiteSpace(provider) || !string.IsNullOrWhiteSpace(model))
        {
            builder.AppendLine();
            if (!string.IsNullOrWhiteSpace(provider))
            {
                builder.AppendLine($"- Provider: {provider}");
            }

            if (!string.IsNullOrWhiteSpace(model))
            {
                builder.AppendLine($"- Model: {model}");
            }
        }

        foreach (var message in orderedMessages)
        {
            var textBlocks = message.ContentBlocks
                .OfType<TextContentBlock>()
                .Where(block => !string.IsNullOrWhiteSpace(block.Text))
                .OrderBy(block => block.Order)
                .ToList();
            // Messages with no non-blank text, such as tool-only assistant turns, leave no trace
            // in the output.
            if (textBlocks.Count == 0)
            {
                continue;
            }

            builder.AppendLine();
            // Only user turns get a heading. Assistant text follows directly, so consecutive
            // assistant messages run together, separated only by blank lines.
            if (message.Type == MessageType.User)
            {
                builder.AppendLine("## User");
            }

            foreach (var block in textBlocks)
            {
                builder.AppendLine();
                builder.AppendLine(block.Text.TrimEnd());
            }
        }

        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Renders one block as a level-four section. Every case starts with a blank line, so sections
    /// stay separated no matter what preceded them.
    /// </summary>
    private static void AppendContentBlock(StringBuilder builder, MessageContentBlock block)
    {
        switch (block)
        {
            case TextContentBlock textBlock:
                builder.AppendLine();
                // Whitespace-only text shows a placeholder instead of an empty paragraph.
                builder.AppendLine(string.IsNullOrWhiteSpace(textBlock.Text) ? "_Empty text block_" : textBlock.Text.TrimEnd());
                break;

            case ThinkingContentBlock thinkingBlock:
                builder.AppendLine();
                builder.AppendLine("#### Thinking");
                builder.AppendLine();
                // Redacted thinking prints a fixed notice in place of its content.
                if (thinkingBlock.IsRedacted)
                {
                    builder.AppendLine("Thinking content redacted.");
                }
                else
                {
                    AppendFencedBlock(builder, "text", thinkingBlock.Content);
                }
                break;

            case ToolUseContentBlock toolUseBlock:
                builder.AppendLine();
                builder.AppendLine($"#### Tool Use: {FallbackText(toolUseBlock.ToolName)}");
                builder.AppendLine();
                builder.AppendLine($"- Tool ID: {FallbackText(toolUseBlock.ToolId)}");
                // Tool parameters are fenced as json or text, depending on their first non-space
                // character.
                AppendFencedBlock(builder, LooksLikeJson(toolUseBlock.Parameters) ? "json" : "text", toolUseBlock.Parameters);
                break;

            case ToolResultContentBlock toolResultBlock:
                builder.AppendLine();
                builder.AppendLine("#### Tool Result");
                builder.AppendLine();
                builder.AppendLine($"- Tool ID: {FallbackText(toolResultBlock.ToolId)}");
                builder.AppendLine($"- Status: {(toolResultBlock.IsError ? "Error" : "Success")}");
                if (!string.IsNullOrWhiteSpace(toolResultBlock.ErrorMessage))
                {
                    builder.AppendLine($"- Error: {toolResultBlock.ErrorMessage}");
                }
                // The result is always fenced, even when empty. AppendFencedBlock then writes an
                // empty line between the fences.
                AppendFencedBlock(builder, "text", toolResultBlock.Result);
                break;

            case DocumentContentBlock documentBlock:
                builder.AppendLine();
                builder.AppendLine("#### Document");
                builder.AppendLine();
                builder.AppendLine($"- Title: {FallbackText(documentBlock.Title)}");
                builder.AppendLine($"- Media Type: {FallbackText(documentBlock.MediaType)}");
                // Sources go through DescribeSource, so data URIs and very long values are
                // shortened.
                builder.AppendLine($"- Source: {DescribeSource(documentBlock.Source)}");
                if (documentBlock.Size.HasValue)
                {
                    builder.AppendLine($"- Size: {documentBlock.Size.Value} bytes");
                }

                if (!string.IsNullOrWhiteSpace(documentBlock.ExtractedText))
                {
                    AppendFencedBlock(builder, "text", documentBlock.ExtractedText);
                }
                break;

            case ImageContentBlock imageBlock:
                builder.AppendLine();
                builder.AppendLine("#### Image");
                builder.AppendLine();
                builder.AppendLine($"- Media Type: {FallbackText(imageBlock.MediaType)}");
                builder.AppendLine($"- Source: {DescribeSource(imageBlock.Source)}");
                if (!string.IsNullOrWhiteSpace(imageBlock.Detail))
                {
                    builder.AppendLine($"- Detail: {imageBlock.Detail}");
                }
                if (imageBlock.Width.HasValue || imageBlock.Height.HasValue)
                {
                    // A missing side prints as "?". Example: Width 640 with no Height renders
                    // "640x?". Invariant culture keeps the digits free of culture-specific
                    // formatting.
                    builder.AppendLine($"- Dimensions: {(imageBlock.Width?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "?")}x{(imageBlock.Height?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "?")}");
                }
                if (!string.IsNullOrWhiteSpace(imageBlock.AltText))
                {
                    builder.AppendLine($"- Alt Text: {imageBlock.AltText}");
                }
                break;

            case CodeExecutionBlock codeExecutionBlock:
                builder.AppendLine();
                builder.AppendLine($"#### Code Execution ({FallbackText(codeExecutionBlock.Language)})");
                builder.AppendLine();
                // The block's language doubles as the fence's info string, falling back to "text"
                // when it is blank.
                AppendFencedBlock(builder, string.IsNullOrWhiteSpace(codeExecutionBlock.Language) ? "text" : codeExecutionBlock.Language, codeExecutionBlock.Code);
                if (codeExecutionBlock.ExitCode.HasValue)
                {
                    builder.AppendLine($"- Exit Code: {codeExecutionBlock.ExitCode.Value}");
                }
                if (codeExecutionBlock.ExecutionTimeMs.HasValue)
                {
                    builder.AppendLine($"- Duration: {codeExecutionBlock.ExecutionTimeMs.Value} ms");
                }
                if (!string.IsNullOrWhiteSpace(codeExecutionBlock.Output))
                {
                    builder.AppendLine();
                    builder.AppendLine("Output:");
                    AppendFencedBlock(builder, "text", codeExecutionBlock.Output);
                }
                if (!string.IsNullOrWhiteSpace(codeExecutionBlock.ErrorOutput))
                {
                    builder.AppendLine();
                    builder.AppendLine("Error Output:");
                    AppendFencedBlock(builder, "text", codeExecutionBlock.ErrorOutput);
                }
                break;

            case ResultContentBlock resultBlock:
                builder.AppendLine();
                builder.AppendLine("#### Result");
                builder.AppendLine();
                builder.AppendLine($"- Outcome: {(resultBlock.IsError ? "Error" : "Success")}");
                builder.AppendLine($"- Subtype: {FallbackText(resultBlock.Subtype)}");
                builder.AppendLine($"- Turns: {resultBlock.NumTurns}");
                builder.AppendLine($"- Total Duration: {resultBlock.DurationMs} ms");
                builder.AppendLine($"- API Duration: {resultBlock.DurationApiMs} ms");
                if (resultBlock.TotalCostUsd.HasValue)
                {
                    // Up to six decimals without trailing zeros, in invariant culture. Example:
                    // 0.0123456 renders as "0.012346", and 1.5 renders as "1.5".
                    builder.AppendLine($"- Total Cost USD: {resultBlock.TotalCostUsd.Value.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture)}");
                }
                if (!string.IsNullOrWhiteSpace(resultBlock.Result))
                {
                    AppendFencedBlock(builder, "text", resultBlock.Result);
                }
                if (!string.IsNullOrWhiteSpace(resultBlock.Usage))
                {
                    builder.AppendLine();
                    builder.AppendLine("Usage:");
                    AppendFencedBlock(builder, LooksLikeJson(resultBlock.Usage) ? "json" : "text", resultBlock.Usage);
                }
                break;

            // Any block type not matched above is listed by its Type with a notice instead of
            // being dropped.
            default:
                builder.AppendLine();
                builder.AppendLine($"#### Unsupported Block ({block.Type})");
                builder.AppendLine();
                builder.AppendLine("This content block type does not yet have a dedicated Markdown renderer.");
                break;
        }
    }

    /// <summary>
    /// Uses tilde fences, so content that contains backtick fences stays inside the block. Null or
    /// blank content produces a single empty line between the fences.
    /// </summary>
    private static void AppendFencedBlock(StringBuilder builder, string language, string? content)
    {
        builder.AppendLine();
        builder.AppendLine($"~~~{language}");
        builder.AppendLine(string.IsNullOrWhiteSpace(content) ? string.Empty : content.TrimEnd());
        builder.AppendLine("~~~");
    }

    /// <summary>
    /// Any type other than User or System is labelled Assistant. A hero name is appended only when
    /// the type is exactly Assistant and the snapshot holds a non-blank name.
    /// </summary>
    private static string ResolveSpeakerLabel(SessionExportMessageDto message)
    {
        var speaker = message.Type switch
        {
            MessageType.User => "User",
            MessageType.System => "System",
            _ => "Assistant"
        };

        if (message.Type == MessageType.Assistant && !string.IsNullOrWhiteSpace(message.HeroSnapshot?.HeroName))
        {
            return $"{speaker} ({message.HeroSnapshot.HeroName})";
        }

        return speaker;
    }

    /// <summary>
    /// Returns "N/A" for blank input and a fixed phrase for data: URIs, keeping their content out
    /// of the Markdown. Values longer than 160 characters are cut to 157 characters plus "...", so
    /// the result never exceeds 160.
    /// </summary>
    private static string DescribeSource(string? source)
    {
        if (string.IsNullOrWhiteSpace(source))
        {
            return "N/A";
        }

        var trimmed = source.Trim();
        if (trimmed.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
        {
            return "Embedded data omitted";
        }

        return trimmed.Length <= 160
            ? trimmed
            : trimmed[..157] + "...";
    }

    /// <summary>
    /// This is only a first-character check after leading whitespace. "[not json" counts as JSON,
    /// and the content is never parsed.
    /// </summary>
    private static bool LooksLikeJson(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var trimmed = value.TrimStart();
        return trimmed.StartsWith("{", StringComparison.Ordinal) || trimmed.StartsWith("[", StringComparison.Ordinal);
    }

    /// <summary>
    /// Local times are converted to UTC, while Unspecified values are relabelled as UTC without
    /// shifting. Example: 10:00 Local in a UTC+2 zone prints as 08:00:00 UTC.
    /// </summary>
    private static string FormatTimestamp(DateTime timestamp)
    {
        var utc = timestamp.Kind != DateTimeKind.Unspecified
            ? timestamp.ToUniversalTime()
            : DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);

        return utc.ToString("yyyy-MM-dd HH:mm:ss 'UTC'", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Null, empty and whitespace-only values all become "N/A". Anything else is returned
    /// unchanged, without trimming.
    /// </summary>
    private static string FallbackText(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? "N/A" : value;
    }
}
