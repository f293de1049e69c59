using Orleans;

namespace CalsaBex.Application.Contracts.Orleans;
