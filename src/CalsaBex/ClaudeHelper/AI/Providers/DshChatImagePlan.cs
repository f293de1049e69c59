using TallaTia.Libs.Core.Acp;
using TallaTia.Libs.Imaging;
using TallaTia.Libs.Providers.Dsh;
using CalsaBex.ClaudeHelper.AI.Mappers;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Extra sections of a dsh chat request: the inline media catalog for the system prompt and
/// the attachments themselves.
/// </summary>
internal sealed record DshChatImagePlan(
    string? SystemMessage,
    IReadOnlyList<DshImageAttachment> Attachments,
    IReadOnlyList<string> ManifestRows);
