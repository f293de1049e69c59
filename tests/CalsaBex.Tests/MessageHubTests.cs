/*
 * Checks the SignalR message hub end to end against the shared host, through clients using the
 * MessagePack protocol. One test walks every type the hub sends or returns and serializes each
 * with the hub's own options. Another subscribes a client to a chat session, then drives a Claude
 * turn and a game driver round, and checks the streamed blocks, the probe request and that the
 * connection stays up. A third joins two connections to the voice input group and relays text, a
 * command and its result between them. Received payloads arrive as maps keyed by member name,
 * which the tests read by key.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using CalsaBex.HttpApi.GrpcContracts.Session.V1;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.SignalR.Hubs;
using MessagePack;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Orleans;
using Xunit;
using PostMessageRequest = CalsaBex.HttpApi.GrpcContracts.Session.V1.PostMessageRequest;

namespace CalsaBex.Tests;

/// <summary>What the message hub pushes reaches its MessagePack clients, and the remote voice input relay.</summary>
[Collection(HostCollection.Name)]
public class MessageHubTests(HostFixture host)
{
    [Fact]
    public void Every_type_the_hub_sends_or_returns_is_written_with_the_hubs_message_pack_options()
    {
        // Uses the same serializer options the hub protocol is registered with, so any resolver
        // gap there fails here.
        var options = host.Services.GetRequiredService<IOptions<MessagePackHubProtocolOptions>>().Value.SerializerOptions;
        // Candidate concrete types for abstract or interface members are drawn from both model
        // assemblies.
        var models = typeof(SignalRDtoBase).Assembly.GetTypes().Concat(typeof(IMessageClient).Assembly.GetTypes()).Distinct().ToList();
        // Each type is visited once, which also ends the recursion on models that refer to
        // themselves.
        var seen = new HashSet<Type>();
        var failures = new List<string>();
        // A value object (session, hero, project id) has no valid uninitialized value: it gets a new one.
        static object? NewValue(Type type) => type.GetMethod("New", BindingFlags.Static | BindingFlags.Public, Type.EmptyTypes) is { } create && create.ReturnType == type ? create.Invoke(null, null) : null;
        // Builds an instance through a static New factory, else a parameterless constructor
        // (non-public ones included), else an uninitialized object. It then fills each settable
        // property whose type has a New factory, so value objects are not left empty. Any
        // exception is recorded with the first line of its innermost message, so one bad type does
        // not stop the walk.
        void Write(Type declared, Type concrete)
        {
            try
            {
                var instance = NewValue(concrete) ?? (concrete.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) is { } constructor
                    ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(concrete));
                foreach (var property in concrete.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(property => property.SetMethod is not null))
                {
                    if (NewValue(Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType) is { } value)
                    {
                        property.SetValue(instance, value);
                    }
                }
                // Writing as the declared type makes a union or interface formatter handle the
                // concrete type.
                MessagePackSerializer.Serialize(declared, instance, options);
            }
            catch (Exception exception)
            {
                failures.Add($"{declared.Name} as {concrete.Name}: {exception.GetBaseException().Message.Split('\n')[0]}");
            }
        }
        // A hub argument is written as its own runtime type; a member is written as its declared type.
        void Visit(Type type, bool argument)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            // Strings and object are leaves with nothing to walk.
            if (type == typeof(string) || type == typeof(object) || !seen.Add(type))
            {
                return;
            }
            // Because && binds tighter than ||, this matches arrays and generic types from System
            // namespaces. Only their element type or type arguments are walked, each as a member.
            if (type.IsArray || type.IsGenericType && type.Namespace!.StartsWith("System"))
            {
                foreach (var inner in type.IsArray ? [type.GetElementType()!] : type.GetGenericArguments())
                {
                    Visit(inner, false);
                }
                return;
            }
            // An abstract type or interface stands for every non-abstract model type assignable to
            // it.
            var concretes = type.IsAbstract || type.IsInterface ? models.Where(model => type.IsAssignableFrom(model) && !model.IsAbstract).ToList() : [type];
            foreach (var concrete in concretes)
            {
                // An argument is written as the concrete type itself; a member is written through
                // its declared type.
                Write(argument ? concrete : type, concrete);
                var members = concrete.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(property => property.GetIndexParameters().Length == 0).Select(property => (property.PropertyType, (MemberInfo)property))
                    .Concat(concrete.GetFields(BindingFlags.Instance | BindingFlags.Public).Select(field => (field.FieldType, (MemberInfo)field)));
                // Members marked IgnoreMember are never serialized, so their types are not walked.
                foreach (var (memberType, _) in members.Where(member => member.Item2.GetCustomAttribute<IgnoreMemberAttribute>() is null))
                {
                    Visit(memberType, false);
                }
            }
        }

        // The roots are the parameter types of the client methods the hub calls, plus the first
        // generic argument of each generic return type of the hub's own public methods, such as T
        // in Task<T>.
        foreach (var sent in typeof(IMessageClient).GetMethods().SelectMany(method => method.GetParameters()).Select(parameter => parameter.ParameterType)
            .Concat(typeof(MessageHub).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
                .Select(method => method.ReturnType).Where(returned => returned.IsGenericType).Select(returned => returned.GetGenericArguments()[0])))
        {
            Visit(sent, true);
        }

        // All failures are reported together, with duplicates removed.
        Assert.True(failures.Count == 0, string.Join("\n", failures.Distinct()));
    }

    [Fact]
    public async Task A_subscribed_client_receives_a_whole_claude_turn_and_stays_connected_across_a_game_driver_round()
    {
        var (_, _, sessionId) = await host.OpenClaudeChatAsync("hub-turn");
        var received = new ConcurrentQueue<(string Method, IDictionary<object, object> Message)>();
        // Only pushes to these two client methods are queued.
        await using var connection = await host.ConnectHubAsync(received, "ReceiveMessage", "QuavazoAdventureProbeRequested");

        // Subscribing before the post lets the client see the turn while it streams.
        await connection.InvokeAsync<object>(CommandTypes.SUBSCRIBE_TO_SESSION, sessionId, "turn", "live-only", DateTime.UtcNow);
        await host.CallAsync<PostSessionMessageResponse>("tallatia.session.v1.SessionMessagingService/PostSessionMessage",
            new PostSessionMessageRequest { SessionId = sessionId, Body = new PostMessageRequest { Content = "relay this turn", Mode = "Edit" } });
        // The test takes MessageCompleted as the end of the turn before it reads the streaming
        // pushes.
        await HostFixture.ReceivedAsync(received, "ReceiveMessage", message => Equals(message["type"], SignalRDtoType.MessageCompleted));
        // A block comes as [its ContentBlockType number, its members].
        var blocks = received.Where(item => Equals(item.Message["type"], SignalRDtoType.MessageStreaming))
            .SelectMany(item => ((object[])item.Message["messages"]).Cast<IDictionary<object, object>>())
            .SelectMany(message => ((object[])message["contentBlocks"]).Cast<object[]>()
                .Select(block => ((MessageType)Convert.ToInt32(message["type"]), (ContentBlockType)Convert.ToInt32(block[0]), (IDictionary<object, object>)block[1]))).ToList();

        var grains = host.Services.GetRequiredService<IGrainFactory>();
        // Sets debug balances, then runs at most three probe cycles, stopping early once a probe
        // request has been queued.
        await grains.GetQuavazoGrain().SetDebugBalancesAsync(100_000_000, DateTime.UtcNow);
        for (var round = 0; round < 3 && !received.Any(item => item.Method == "QuavazoAdventureProbeRequested"); round++)
        {
            await grains.GetGameDriverGrain().RunProbeCycleAsync();
        }
        var probe = await HostFixture.ReceivedAsync(received, "QuavazoAdventureProbeRequested");
        // After the game driver round the subscription must still verify as active, and the client
        // must still be connected.
        var verified = await connection.InvokeAsync<IDictionary<object, object>>("VerifySessionSubscription", sessionId);

        // The posted text must come back as a user text block, followed by an assistant text block
        // and a result block with subtype success.
        Assert.Contains(blocks, block => block is (MessageType.User, ContentBlockType.Text, var user) && Equals(user["text"], "relay this turn"));
        Assert.Contains(blocks, block => block is (MessageType.Assistant, ContentBlockType.Text, _));
        Assert.Contains(blocks, block => block is (MessageType.Result, ContentBlockType.Result, var result) && Equals(result["subtype"], "success"));
        Assert.Equal("built-in", probe["pluginId"]);
        Assert.Equal(("active", HubConnectionState.Connected), (verified["verificationState"], connection.State));
    }

    [Fact]
    public async Task Two_connections_of_the_voice_input_group_relay_dictated_text_and_a_command_and_its_result()
    {
        // Two connections with separate queues act as a phone and a desk in the same voice input
        // group.
        var phoneReceived = new ConcurrentQueue<(string Method, IDictionary<object, object> Message)>();
        var deskReceived = new ConcurrentQueue<(string Method, IDictionary<object, object> Message)>();
        string[] events = ["RemoteVoiceInputReceived", "RemoteVoiceInputCommandRequested", "RemoteVoiceInputCommandResult", "ErrorOccurred"];
        await using var phone = await host.ConnectHubAsync(phoneReceived, events);
        await using var desk = await host.ConnectHubAsync(deskReceived, events);

        var joined = await phone.InvokeAsync<IDictionary<object, object>>(CommandTypes.JOIN_REMOTE_VOICE_INPUT, "join-1", "phone");
        await desk.InvokeAsync<object>(CommandTypes.JOIN_REMOTE_VOICE_INPUT, "join-2", "desk");
        // The phone gets an accepted reply carrying its request id, and the desk receives the text
        // with the phone's connection id as sender.
        var accepted = await phone.InvokeAsync<IDictionary<object, object>>(CommandTypes.SEND_REMOTE_VOICE_INPUT, "hello desk", true, "send-1", "phone");
        var dictated = await HostFixture.ReceivedAsync(deskReceived, "RemoteVoiceInputReceived");
        // The 3L argument comes back as receiverRevision in the result relayed to the phone.
        await phone.InvokeAsync<object>(CommandTypes.EXECUTE_REMOTE_VOICE_INPUT_COMMAND, "submit", "send it", 3L, "command-1", "phone");
        var requested = await HostFixture.ReceivedAsync(deskReceived, "RemoteVoiceInputCommandRequested");
        var report = new Dictionary<string, object> { ["requestId"] = "command-1", ["commandId"] = "submit", ["status"] = "failed", ["errorCode"] = "BUSY" };
        // The desk's failed report with errorCode BUSY is relayed to the phone, with the desk
        // named as receiver.
        await desk.InvokeAsync<object>(CommandTypes.REPORT_REMOTE_VOICE_INPUT_COMMAND_RESULT, report);
        var result = await HostFixture.ReceivedAsync(phoneReceived, "RemoteVoiceInputCommandResult");
        // Reporting the same request again is refused with a HubException naming the request id,
        // and the desk also gets an ErrorOccurred push with UnknownCommandRequest, so each result
        // is accepted only once.
        var reportedTwice = await Assert.ThrowsAsync<HubException>(() => desk.InvokeAsync<object>(CommandTypes.REPORT_REMOTE_VOICE_INPUT_COMMAND_RESULT, report));
        // While the phone is out of the group the desk's text must not reach it; after rejoining,
        // the next text does.
        await phone.InvokeAsync<object>(CommandTypes.LEAVE_REMOTE_VOICE_INPUT, "leave-1", "phone");
        await desk.InvokeAsync<object>(CommandTypes.SEND_REMOTE_VOICE_INPUT, "after leaving", false, "send-2", "desk");
        await phone.InvokeAsync<object>(CommandTypes.JOIN_REMOTE_VOICE_INPUT, "join-3", "phone");
        await desk.InvokeAsync<object>(CommandTypes.SEND_REMOTE_VOICE_INPUT, "back again", false, "send-3", "desk");
        await HostFixture.ReceivedAsync(phoneReceived, "RemoteVoiceInputReceived", message => Equals(message["text"], "back again"));

        Assert.Equal((RemoteVoiceInputGroup.Name, "phone"), (joined["groupName"], joined["inputInstanceId"]));
        Assert.Equal(("send-1", SignalRDtoType.RemoteVoiceInputSendAccepted), (accepted["requestId"], accepted["type"]));
        Assert.Equal(("hello desk", true, phone.ConnectionId), (dictated["text"], dictated["confirmAfterInsert"], dictated["senderConnectionId"]));
        Assert.Equal(("submit", "send it", phone.ConnectionId), (requested["commandId"], requested["text"], requested["senderConnectionId"]));
        Assert.Equal(("command-1", "failed", "BUSY", desk.ConnectionId, 3L), (result["requestId"], result["status"], result["errorCode"], result["receiverConnectionId"], Convert.ToInt64(result["receiverRevision"])));
        Assert.Contains("command-1", reportedTwice.Message);
        Assert.Equal(RemoteVoiceInputErrorCodes.UnknownCommandRequest, (await HostFixture.ReceivedAsync(deskReceived, "ErrorOccurred"))["code"]);
        // No text other than back again may have reached the phone, so its own earlier send was
        // not echoed back and nothing arrived while it was away.
        Assert.DoesNotContain(phoneReceived, item => item.Method == "RemoteVoiceInputReceived" && !Equals(item.Message["text"], "back again"));
    }
}
