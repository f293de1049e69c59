using TallaTia.Libs.Core;
using CalsaBex.ClaudeHelper;
using AIProviderType = CalsaBex.Models.AIProviderType;
using IOrleansRuntimeConversationMemoryCompactorClient = CalsaBex.Orleans.Services.IOrleansRuntimeConversationMemoryCompactorClient;
#nullable enable
