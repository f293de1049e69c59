/*
 * Three session contract owners with explicit values from zero to two.
 */
namespace CalsaBex.Orleans;

internal enum SessionContractOwner
{
    Shared = 0,
    Chat = 1,
    Proposal = 2
}
