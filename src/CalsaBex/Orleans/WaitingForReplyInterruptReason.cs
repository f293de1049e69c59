/*
 * Two interrupt reasons for waiting-for-reply, Delete and Archive, valued zero and one.
 */
namespace CalsaBex.Orleans;

internal enum WaitingForReplyInterruptReason
{
    Delete = 0,
    Archive = 1
}
