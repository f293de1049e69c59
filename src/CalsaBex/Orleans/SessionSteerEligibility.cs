/*
 * Decides whether a pending message can be used for steering. It must be interactive user input
 * with no association, an execution message id and non-blank text, and its metadata must not hold
 * an image or path-reference attachment key.
 */
using Orleans;
using CalsaBex.Models;
using CalsaBex.Orleans.Models;

namespace CalsaBex.Orleans;

internal static class SessionSteerEligibility
{
    private const string PathReferencesAttachmentKey = "pathReferences";

    public static bool CanSteer(PendingMessage message)
    {
        return message.InteractiveUserInput &&
               message.AssociationType == MessageAssociationType.None &&
               message.ExecutionMessageId != null &&
               !string.IsNullOrWhiteSpace(message.Message) &&
               !HasAttachments(message.Metadata);
    }

    private static bool HasAttachments(Dictionary<string, string>? metadata)
    {
        return metadata is not null &&
               (metadata.ContainsKey("chatImageRefs") || metadata.ContainsKey(PathReferencesAttachmentKey));
    }
}
