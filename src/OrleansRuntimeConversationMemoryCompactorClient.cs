using TallaTia.Libs.Core;
using CalsaBex.ClaudeHelper;
using AIProviderType = CalsaBex.Models.AIProviderType;
#nullable enable
