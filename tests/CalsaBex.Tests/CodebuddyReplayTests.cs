/*
 * Runs a chat round trip through the in-process host once for each of two CLI executors, codebuddy
 * and gemini. For each executor it creates a project folder, a hero bound to that executor and a
 * chat session. It then subscribes a SignalR connection to the session and posts three prompts
 * that all start with the same "v5 " text. After each post it polls the stored messages until one
 * more Result message exists, then waits for one MessageCompleted push per turn. Finally it checks
 * that the stored assistant texts and the last pushed text of each assistant message both equal
 * the three prompts, in order.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using CalsaBex.HttpApi.GrpcContracts.Session.V1;
using CalsaBex.Models;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using MessageResponseDto = CalsaBex.HttpApi.GrpcContracts.Session.V1.MessageResponseDto;
using PostMessageRequest = CalsaBex.HttpApi.GrpcContracts.Session.V1.PostMessageRequest;

namespace CalsaBex.Tests;

/// <summary>A resumed codebuddy chat whose replies begin alike, on the host started in process.</summary>
[Collection(HostCollection.Name)]
public class CodebuddyReplayTests(HostFixture host)
{
    /// <summary>
    /// Shared service path prefix for both the post and the read calls.
    /// </summary>
    private const string Messaging = "tallatia.session.v1.SessionMessagingService/";

    [Fact]
    public async Task Three_turns_that_begin_alike_are_stored_and_pushed_whole_by_codebuddy_and_by_another_acp_cli()
    {
        // Each pair gives the executor type and the id used as CLI equipment id and in names, so
        // the two passes get separate folders, projects and sessions.
        foreach (var (executor, cli) in new[] { (AIProviderType.CodebuddyCli, "codebuddy"), (AIProviderType.GeminiCli, "gemini") })
        {
            var folder = Directory.CreateDirectory(Path.Combine(host.Home, "projects", "replay-" + cli)).FullName;
            var project = (await host.CallAsync<CreateProjectResponse>("tallatia.project.v1.ProjectService/CreateProject",
                new CreateProjectRequest { Body = new CreateProjectDto { Name = "replay-" + cli, Path = folder } })).Result;
            var hero = await host.WithAsync(heroes => heroes.CreateAsync(new CalsaBex.Application.Contracts.Dto.CreateHeroDto
            {
                Name = "replay " + cli, ExecutorType = executor, CliEquipmentId = cli, ModelEquipmentId = "m1", Model = "m1", IsEnabled = true
            }));
            var sessionId = (await host.CallAsync<OpenChatSessionResponse>("tallatia.session.v1.SessionsService/OpenChatSession", new OpenChatSessionRequest
            {
                Body = new CreateChatSessionRequest { Title = "replay", ProjectId = project.Id, HeroId = hero.Id.ToString() }
            })).Result.SessionId;
            // Hub callbacks can run on other threads than the test, so pushes are collected in a
            // concurrent queue.
            var pushed = new ConcurrentQueue<(string Method, IDictionary<object, object> Message)>();
            await using var connection = await host.ConnectHubAsync(pushed, "ReceiveMessage");
            // Subscribing before the first post means pushes for turn one are already captured.
            await connection.InvokeAsync<object>(CommandTypes.SUBSCRIBE_TO_SESSION, sessionId, "replay", "live-only", DateTime.UtcNow);
            string[] turns = [$"v5 first ping for {cli}", $"v5 second turn for {cli}", $"v5 third turn for {cli}"];
            IReadOnlyList<MessageResponseDto> messages = [];

            for (var turn = 0; turn < turns.Length; turn++)
            {
                await host.CallAsync<PostSessionMessageResponse>(Messaging + "PostSessionMessage",
                    new PostSessionMessageRequest { SessionId = sessionId, Body = new PostMessageRequest { Content = turns[turn], Mode = "Edit" } });
                // The loop ends once the Result count exceeds the turn index: turn 0 needs one
                // Result and turn 2 needs three. It polls up to 150 times at 200 ms, about 30 s
                // per turn. On timeout it simply stops, and the assertions below fail.
                for (var attempt = 0; attempt < 150 && messages.Count(message => message.Type == "Result") <= turn; attempt++)
                {
                    await Task.Delay(200);
                    messages = (await host.CallAsync<GetSessionMessagesResponse>(Messaging + "GetSessionMessages",
                        new GetSessionMessagesRequest { SessionId = sessionId })).Result.Messages;
                }
            }
            // Pushes can trail the stored state, so this waits up to 50 × 200 ms more for one
            // MessageCompleted push per turn.
            for (var attempt = 0; attempt < 50 && pushed.Count(item => Equals(item.Message["type"], SignalRDtoType.MessageCompleted)) < turns.Length; attempt++)
            {
                await Task.Delay(200);
            }
            // The list is reversed before comparing with the prompts oldest first. Text from all
            // blocks is joined, and blocks without text add nothing because Concat treats null as
            // empty.
            var stored = messages.Where(message => message.Type == "Assistant").Reverse()
                .Select(message => string.Concat(JsonDocument.Parse(message.ToString()).RootElement.GetProperty("contentBlocks").EnumerateArray()
                    .Select(block => block.TryGetProperty("text", out var text) ? text.GetString() : null)));
            // The last text the hub pushed for each assistant message, in the order the messages came.
            var streamed = pushed.Select(item => item.Message).Where(item => item.TryGetValue("messages", out var list) && list is object[])
                .SelectMany(item => ((object[])item["messages"]).Cast<IDictionary<object, object>>())
                .Where(message => (MessageType)Convert.ToInt32(message["type"]) == MessageType.Assistant)
                .GroupBy(message => message["id"])
                .Select(group => string.Concat(((object[])group.Last()["contentBlocks"]).Cast<object[]>()
                    .Select(block => ((IDictionary<object, object>)block[1]).TryGetValue("text", out var text) ? text as string : null)));

            // Every prompt starts with "v5 ", so a reply cut down to that common start or merged
            // with another turn would fail these whole-string checks.
            Assert.Equal(turns, stored);
            Assert.Equal(turns, streamed);
        }
    }
}
