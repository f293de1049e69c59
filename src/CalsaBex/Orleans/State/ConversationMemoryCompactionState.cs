using Orleans;
using Volo.Abp.Data;
namespace CalsaBex.Orleans.State;
// State classes MUST use [GenerateSerializer] (NOT [GenerateCodeForDeclaringAssembly] for silos)
// See: TallaTia.Libs/.local/agents/design/orleans-grain-design.md Section 2.3
