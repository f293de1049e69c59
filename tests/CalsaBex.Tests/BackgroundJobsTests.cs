/*
 * Runs against a started host shared through the host collection fixture, calling its gRPC methods
 * by path and reading state through its service provider, to check work that happens after a
 * request returns: scheduled message dispatch, scheduled plan runs, the plan-file watcher and
 * message hub pushes. Because the dispatcher, scheduler and watcher act on their own intervals,
 * assertions poll with EventuallyAsync until a condition holds or a deadline passes. Hub pushes
 * are caught by a MessagePack hub connection that completes a TaskCompletionSource on the first
 * matching message. Each test creates its own session or project under a distinct name.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.HttpApi.GrpcContracts.Community.V1;
using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using CalsaBex.HttpApi.GrpcContracts.Session.V1;
using CalsaBex.Models;
using Google.Protobuf.WellKnownTypes;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using CreateProjectDto = CalsaBex.HttpApi.GrpcContracts.Project.V1.CreateProjectDto;
using PostMessageRequest = CalsaBex.HttpApi.GrpcContracts.Session.V1.PostMessageRequest;
using ScheduledPlanSaveRequest = CalsaBex.HttpApi.GrpcContracts.Community.V1.ScheduledPlanSaveRequest;
using ScheduledPlanScheduleDto = CalsaBex.HttpApi.GrpcContracts.Community.V1.ScheduledPlanScheduleDto;

namespace CalsaBex.Tests;

/// <summary>The background jobs of the started host: scheduled messages and plans, and the pushes of the message hub.</summary>
[Collection(HostCollection.Name)]
public class BackgroundJobsTests(HostFixture host)
{
    /// <summary>
    /// Posts text in Edit mode; a scheduledAt value is sent as ScheduledAtUtc and turns the post
    /// into a scheduled message instead of an immediate one.
    /// </summary>
    private Task<PostSessionMessageResponse> PostAsync(string sessionId, string text, DateTimeOffset? scheduledAt = null)
    {
        var body = new PostMessageRequest { Content = text, Mode = "Edit" };
        if (scheduledAt is { } at)
        {
            body.ScheduledAtUtc = Timestamp.FromDateTimeOffset(at);
        }
        return host.CallAsync<PostSessionMessageResponse>("tallatia.session.v1.SessionMessagingService/PostSessionMessage",
            new PostSessionMessageRequest { SessionId = sessionId, Body = body });
    }

    /// <summary>
    /// Reads up to 50 messages oldest first from a fresh scope and reports whether any assistant
    /// message has a text block exactly equal to the given text, which is the reply these tests
    /// wait for.
    /// </summary>
    private async Task<bool> RepliedAsync(string sessionId, string text)
    {
        using var scope = host.Services.CreateScope();
        var list = await scope.ServiceProvider.GetRequiredService<ISessionMessagingAppService>().GetMessages(Guid.Parse(sessionId), 1, 50, null!, "asc");
        return list.Messages.Any(message => message.Type == MessageType.Assistant
            && message.ContentBlocks.OfType<TextContentBlock>().Any(block => block.Text == text));
    }

    /// <summary>
    /// Without a typed handler the MessagePack argument arrives as a loose dictionary; only
    /// messages accepted by wanted complete pushed, and TrySetResult ignores every later match.
    /// </summary>
    private async Task<HubConnection> ConnectHubAsync(string method, Func<IDictionary<object, object>, bool> wanted, TaskCompletionSource<IDictionary<object, object>> pushed)
    {
        var connection = new HubConnectionBuilder()
            .WithUrl(new Uri(host.Http.BaseAddress!, "hubs/message"))
            .AddMessagePackProtocol()
            .Build();
        connection.On(method, [typeof(object)], arguments =>
        {
            if (arguments[0] is IDictionary<object, object> message && wanted(message))
            {
                pushed.TrySetResult(message);
            }
            return Task.CompletedTask;
        });
        await connection.StartAsync();
        return connection;
    }

    /// <summary>
    /// Reads once, then re-reads every 250 ms until done holds or the deadline passes, and returns
    /// the last value either way so the caller's assertion reports it; a 45 second window allows
    /// about 180 re-reads.
    /// </summary>
    private static async Task<T> EventuallyAsync<T>(Func<Task<T>> read, Func<T, bool> done, TimeSpan within)
    {
        var until = DateTime.UtcNow + within;
        var value = await read();
        while (!done(value) && DateTime.UtcNow < until)
        {
            await Task.Delay(250);
            value = await read();
        }
        return value;
    }

    [Fact]
    public async Task A_message_scheduled_seconds_ahead_is_released_by_the_dispatcher_and_answered()
    {
        var (_, _, sessionId) = await host.OpenClaudeChatAsync("scheduled-message");

        // Scheduled two seconds ahead, so only the dispatcher can release it.
        var scheduled = (await PostAsync(sessionId, "wake me later", DateTimeOffset.UtcNow.AddSeconds(2))).Result;
        // Checked right away to show the message was not answered before its time.
        var answeredEarly = await RepliedAsync(sessionId, "wake me later");

        Assert.Equal("Message scheduled successfully", scheduled.Message);
        Assert.False(answeredEarly);
        // The dispatcher grain, started at silo start, ticks every 15 seconds.
        Assert.True(await EventuallyAsync(() => RepliedAsync(sessionId, "wake me later"), replied => replied, TimeSpan.FromSeconds(45)));
    }

    [Fact]
    public async Task A_scheduled_message_due_now_or_a_week_and_more_ahead_is_refused_and_a_cancelled_one_is_no_longer_waiting()
    {
        var (_, _, sessionId) = await host.OpenClaudeChatAsync("scheduled-refusals");

        // One minute in the past and eight days ahead are both refused with gRPC status 3, invalid
        // argument.
        var past = await Assert.ThrowsAsync<GrpcCallException>(() => PostAsync(sessionId, "too late", DateTimeOffset.UtcNow.AddMinutes(-1)));
        var far = await Assert.ThrowsAsync<GrpcCallException>(() => PostAsync(sessionId, "too early", DateTimeOffset.UtcNow.AddDays(8)));
        // One hour ahead is accepted and stays waiting, which gives the cancel calls a target.
        var scheduled = (await PostAsync(sessionId, "never mind", DateTimeOffset.UtcNow.AddHours(1))).Result;
        Task<CancelScheduledMessageResponse> CancelAsync() => host.CallAsync<CancelScheduledMessageResponse>("tallatia.session.v1.SessionMessagingService/CancelScheduledMessage",
            new CancelScheduledMessageRequest { SessionId = sessionId, ScheduledMessageId = scheduled.ScheduledMessageId });

        Assert.Contains("grpc-status=3", past.Message);
        Assert.Contains("grpc-status=3", far.Message);
        // The first cancel succeeds; the same cancel repeated fails because the message is no
        // longer waiting.
        Assert.True((await CancelAsync()).Result.Success);
        Assert.Contains("No waiting scheduled message", (await Assert.ThrowsAsync<GrpcCallException>(CancelAsync)).Message);
    }

    [Fact]
    public async Task A_plan_due_in_a_second_starts_its_proposal_session_on_the_scheduler_tick_and_is_then_completed()
    {
        var folder = Directory.CreateDirectory(Path.Combine(host.Home, "projects", "timed-plan")).FullName;
        var project = (await host.CallAsync<CreateProjectResponse>("tallatia.project.v1.ProjectService/CreateProject",
            new CreateProjectRequest { Body = new CreateProjectDto { Name = "timed-plan", Path = folder } })).Result;
        // The plan payload is a protobuf Struct of string fields naming the project, title,
        // complaint and session type.
        var payload = new Struct();
        foreach (var (key, value) in new[] { ("projectId", project.Id), ("title", "Timed review"), ("chiefComplaint", "Add a login page"), ("type", "Proposal") })
        {
            payload.Fields[key] = Value.ForString(value);
        }

        // A once-mode schedule one second ahead is due by the next scheduler tick.
        var plan = (await host.CallAsync<CreateScheduledPlanResponse>("tallatia.community.v1.ScheduledPlansService/CreateScheduledPlan", new CreateScheduledPlanRequest
        {
            Body = new ScheduledPlanSaveRequest
            {
                Type = "proposal", Scope = "team", Name = "Timed", Enabled = true, Payload = Value.ForStruct(payload),
                Schedule = new ScheduledPlanScheduleDto { Mode = "once", RunAt = Timestamp.FromDateTimeOffset(DateTimeOffset.UtcNow.AddSeconds(1)) },
            },
        })).Result;
        // The scheduler grain, started at silo start, ticks every 30 seconds.
        var sessions = await EventuallyAsync(
            async () => (await host.CallAsync<ListSessionsResponse>("tallatia.session.v1.SessionsService/ListSessions", new ListSessionsRequest { ProjectId = project.Id })).Result.Sessions,
            listed => listed.Count > 0,
            TimeSpan.FromSeconds(75));
        // Listed only after the session appears, so the plan state reflects the finished run.
        var plans = (await host.CallAsync<ListScheduledPlansResponse>("tallatia.community.v1.ScheduledPlansService/ListScheduledPlans",
            new ListScheduledPlansRequest { ProjectId = project.Id })).Result;

        Assert.Equal("scheduled", plan.State);
        Assert.Equal(("Timed review", "Proposal"), (Assert.Single(sessions).Title, sessions[0].Type));
        // A once-mode plan that has run is completed and has no next run time.
        Assert.Equal(("completed", false), (Assert.Single(plans).State, plans[0].NextRunAt is not null));
    }

    [Fact]
    public async Task The_message_hub_pushes_the_updated_session_of_a_posted_message_to_every_client_and_stays_connected()
    {
        var (_, _, sessionId) = await host.OpenClaudeChatAsync("hub-push");
        // Continuations run asynchronously so the awaiting test code does not run inline inside
        // the hub's receive callback.
        var pushed = new TaskCompletionSource<IDictionary<object, object>>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Session updates carry the session summary, which the hub serializes with MessagePack.
        await using var connection = await ConnectHubAsync("SessionUpdated",
            update => update["session"] is IDictionary<object, object> session && Equals(session["sessionId"], sessionId), pushed);

        // An unscheduled post; its session update is what the hub should push.
        await PostAsync(sessionId, "push it");
        var updated = await pushed.Task.WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal(("hub-push", sessionId), (((IDictionary<object, object>)updated["session"])["title"], updated["sessionId"]));
        // The connection must still be open after the push.
        Assert.Equal(HubConnectionState.Connected, connection.State);
    }

    [Fact]
    public async Task A_plan_file_written_by_hand_into_a_project_is_taken_in_by_the_plan_watcher_started_with_the_silo()
    {
        var folder = Directory.CreateDirectory(Path.Combine(host.Home, "projects", "watched-plans")).FullName;
        var project = (await host.CallAsync<CreateProjectResponse>("tallatia.project.v1.ProjectService/CreateProject",
            new CreateProjectRequest { Body = new CreateProjectDto { Name = "watched-plans", Path = folder } })).Result;
        // A project created after the host started is not watched until the watcher's heartbeat
        // registers it.
        var watcher = host.Services.GetRequiredService<CalsaBex.Orleans.ProjectScheduledPlanWatcherRegistry>();
        // A project made after the start is taken in by the watcher's heartbeat, every 60 seconds.
        Assert.True(await EventuallyAsync(() => Task.FromResult(watcher.IsRegistered(Guid.Parse(project.Id))), registered => registered, TimeSpan.FromSeconds(75)));

        var plans = Directory.CreateDirectory(CalsaBex.Application.Services.ProjectScheduledPlanDefinitionStore.GetPlansFolderPath(folder)).FullName;
        // runAt is two days ahead so the plan cannot fire during the test; only its intake by the
        // watcher is checked.
        await File.WriteAllTextAsync(Path.Combine(plans, "edited.yaml"), $"""
            schemaVersion: "1.0"
            type: proposal
            name: Edited
            enabled: true
            payload:
              projectId: {project.Id}
              title: Edited by hand
            schedule:
              mode: once
              runAt: {DateTimeOffset.UtcNow.AddDays(2):yyyy-MM-ddTHH:mm:ss}+00:00
            """);

        var definitions = host.Services.GetRequiredService<CalsaBex.Application.Services.IProjectScheduledPlanDefinitionStore>();
        // The signature of the plans folder as it is now, with the new file in place.
        var current = await definitions.GetSignatureAsync(folder);

        // With a file present the signature differs from the empty one, so matching it proves the
        // file was seen.
        Assert.NotEqual(definitions.EmptySignature, current);
        // The recorded signature catches up to the current one once the watcher has taken the file
        // in.
        Assert.Equal(current, await EventuallyAsync(() => Task.FromResult(definitions.GetRecordedSignature(Guid.Parse(project.Id))), recorded => recorded == current, TimeSpan.FromSeconds(20)));
        // The listed plan carries the name written in the file.
        Assert.Equal("Edited", Assert.Single((await host.CallAsync<ListScheduledPlansResponse>("tallatia.community.v1.ScheduledPlansService/ListScheduledPlans",
            new ListScheduledPlansRequest { ProjectId = project.Id })).Result).Name);
    }

    [Fact]
    public void A_project_git_snapshot_push_is_written_with_the_hubs_message_pack_options()
    {
        // The serializer options the hub's MessagePack protocol is configured with.
        var options = host.Services.GetRequiredService<Microsoft.Extensions.Options.IOptions<Microsoft.AspNetCore.SignalR.MessagePackHubProtocolOptions>>().Value.SerializerOptions;
        var pushed = new ProjectGitSnapshotUpdatedDto
        {
            ProjectId = "p1",
            Snapshot = new ProjectGitSnapshotSignalRDto
            {
                ProjectId = "p1", ProjectPath = "/p1",
                Repositories = [new ProjectGitRepositorySignalRDto { RepositoryPath = ".", FullPath = "/p1", Status = new ProjectGitStatusSignalRDto { Branch = "main" } }]
            }
        };

        // Serializing the typed DTO and reading it back untyped yields nested dictionaries, so the
        // checks below show the wire keys are the names snapshot, repositories, status and branch.
        var read = (IDictionary<object, object>)MessagePack.MessagePackSerializer.Deserialize<object>(MessagePack.MessagePackSerializer.Serialize(pushed, options), options)!;

        var repository = (IDictionary<object, object>)((object[])((IDictionary<object, object>)read["snapshot"])["repositories"])[0];
        Assert.Equal("main", ((IDictionary<object, object>)repository["status"])["branch"]);
    }
}
