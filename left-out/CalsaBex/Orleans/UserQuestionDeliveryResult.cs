/*
 * Two Orleans-serializable outcomes; explicit values keep each name fixed to its number.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
public enum UserQuestionDeliveryResult
{
    Delivered = 0,

    AlreadyExists = 1
}
