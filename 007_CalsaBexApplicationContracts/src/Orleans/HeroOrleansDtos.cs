using Orleans;
using CalsaBex.Models.Hero;

namespace CalsaBex.Application.Contracts.Orleans;
