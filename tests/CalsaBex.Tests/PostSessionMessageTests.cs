/*
 * Posts messages to chat sessions through the messaging app service, resolved from the started
 * host, and checks the mode each user message is stored with. Every test opens its own project,
 * hero and chat session. It then polls the session's messages until the posted text appears, since
 * the stored message may not be readable yet when PostMessage returns.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>Posting a message to a chat session through the app services of the started host.</summary>
[Collection(HostCollection.Name)]
public class PostSessionMessageTests(HostFixture host)
{
    /// <summary>
    /// Each call gets a fresh DI scope, so scoped app services are resolved and disposed per call
    /// instead of being shared between calls.
    /// </summary>
    private async Task<T> WithAsync<T, TService>(Func<TService, Task<T>> call) where TService : notnull
    {
        using var scope = host.Services.CreateScope();
        return await call(scope.ServiceProvider.GetRequiredService<TService>());
    }

    private async Task<Guid> OpenChatSessionAsync()
    {
        // A new temporary folder is the project path, so each session gets a project of its own.
        var repository = Directory.CreateTempSubdirectory("postmsg").FullName;
        var project = await WithAsync<ProjectDto, IProjectAppService>(projects =>
            projects.CreateAsync(new CreateProjectDto { Name = Path.GetFileName(repository), Path = repository }));
        // The six-character random suffix keeps hero names distinct across the tests that share
        // one host.
        var hero = await host.WithAsync(heroes => heroes.CreateAsync(new CreateHeroDto
        {
            Name = "Poster " + Guid.NewGuid().ToString("N")[..6],
            ExecutorType = AIProviderType.ClaudeCodeCli,
            CliEquipmentId = "claude-code",
            ModelEquipmentId = "claude-sonnet-4",
            Model = "claude-sonnet-4",
            IsEnabled = true
        }));
        var session = await WithAsync<SessionResponseDto, ISessionCrudAppService>(sessions => sessions.CreateChatSession(
            new CreateChatSessionRequest { Title = "chat", ProjectId = project.Id, HeroId = hero.Id.ToString() }));
        // The session id comes back as a string and is parsed into the Guid that the messaging
        // service takes.
        return Guid.Parse(session.SessionId.Value);
    }

    private Task<PostMessageResponseDto> PostAsync(Guid sessionId, PostMessageRequest request)
        => WithAsync<PostMessageResponseDto, ISessionMessagingAppService>(messaging => messaging.PostMessage(sessionId, request));

    /// <summary>Waits for the user message with the given text and returns the mode it was sent in.</summary>
    private async Task<MessageMode> SentModeAsync(Guid sessionId, string text)
    {
        // Polls up to 100 times at 100 ms, about 10 seconds. Each pass reads the first 50 messages
        // oldest first and looks for a user message with a text block equal to the text.
        for (var attempt = 0; attempt < 100; attempt++)
        {
            var list = await WithAsync<MessageListResponseDto, ISessionMessagingAppService>(messaging =>
                messaging.GetMessages(sessionId, 1, 50, null!, "asc"));
            var sent = list.Messages.FirstOrDefault(message => message.Type == MessageType.User
                && message.ContentBlocks.OfType<TextContentBlock>().Any(block => block.Text == text));
            if (sent is not null)
            {
                return sent.Mode;
            }

            await Task.Delay(100);
        }

        throw new TimeoutException($"The message '{text}' never reached the session.");
    }

    [Fact]
    public async Task A_message_posted_without_a_mode_reaches_the_chat_session_in_edit_mode()
    {
        var sessionId = await OpenChatSessionAsync();

        var posted = await PostAsync(sessionId, new PostMessageRequest { Content = "hello session" });

        Assert.Equal("Message sent successfully", posted.Message);
        Assert.Equal(MessageMode.Edit, await SentModeAsync(sessionId, "hello session"));
    }

    [Fact]
    public async Task Readonly_is_kept_any_other_mode_is_sent_as_edit_and_an_empty_message_is_refused()
    {
        var sessionId = await OpenChatSessionAsync();

        await PostAsync(sessionId, new PostMessageRequest { Content = "look only", Mode = MessageMode.Readonly });
        Assert.Equal(MessageMode.Readonly, await SentModeAsync(sessionId, "look only"));
        // Any mode other than Readonly, here one cast from 7, is stored as Edit.
        await PostAsync(sessionId, new PostMessageRequest { Content = "unknown mode", Mode = (MessageMode)7 });
        Assert.Equal(MessageMode.Edit, await SentModeAsync(sessionId, "unknown mode"));

        // Content made only of whitespace is refused with a BadHttpRequestException that carries
        // status 400.
        var refused = await Assert.ThrowsAsync<BadHttpRequestException>(() => PostAsync(sessionId, new PostMessageRequest { Content = " " }));
        Assert.Equal(StatusCodes.Status400BadRequest, refused.StatusCode);
    }
}
