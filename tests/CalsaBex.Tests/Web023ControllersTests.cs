/*
 * Exercises the git controller end to end against a real git repository built in a temporary
 * folder. Each test runs inside WithGitControllerAsync, which creates a repository with one
 * committed file and leaves that file changed in the working tree. It then stores a Project
 * pointing at the repository in a data-module database and wires a GitAppService with a fake grain
 * factory into a GitController. Tests call controller actions and unwrap each ActionResult to
 * check its status type and DTO. The temporary folder, including the database file, is removed
 * whether the test passes or fails.
 */
using CalsaBex.Application;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Web.Controllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Volo.Abp;
using Xunit;

namespace CalsaBex.Tests;

public class Web023ControllersTests
{
    [Fact]
    public async Task Git_controller_diffs_stages_and_commits_a_changed_file_of_the_project()
    {
        await WithGitControllerAsync(async (controller, projectId) =>
        {
            // The fixture changed a.txt from "one\ntwo\n" to "one\nthree\n" without staging it, so
            // the unstaged diff shows the removed and the added line.
            var unstaged = Assert.IsType<GitDiffDto>(Assert.IsType<OkObjectResult>((await controller.GetDiff(projectId, null, "a.txt")).Result).Value);
            await controller.StageFile(projectId, null, "a.txt");
            // After StageFile the same change has moved to the index, so it now appears in the
            // staged diff.
            var staged = Assert.IsType<GitDiffDto>(Assert.IsType<OkObjectResult>((await controller.GetDiff(projectId, null, "a.txt", staged: true)).Result).Value);
            var commit = await controller.Commit(projectId, null, new CalsaBex.DomainServices.Contracts.GitCommitRequestDto { Message = "change a" });

            Assert.Contains("-two\n+three", unstaged.Diff);
            Assert.Contains("+three", staged.Diff);
            Assert.True(Assert.IsType<CalsaBex.DomainServices.Contracts.GitCommitResponseDto>(Assert.IsType<OkObjectResult>(commit.Result).Value).Success);
            // Once committed, nothing is left staged; passing "." as the path is expected to
            // behave like null and resolve to the project root.
            Assert.Equal("", Assert.IsType<GitDiffDto>(Assert.IsType<OkObjectResult>((await controller.GetDiff(projectId, ".", "a.txt", staged: true)).Result).Value).Diff);
        });
    }

    [Fact]
    public async Task Git_diff_of_a_path_neither_on_disk_nor_changed_is_not_found_while_an_unchanged_file_gives_an_empty_diff()
    {
        await WithGitControllerAsync(async (controller, projectId) =>
        {
            // nope.txt neither exists nor appears in git status, which must map to a 404 carrying
            // the FILE_NOT_FOUND error code.
            var missing = await controller.GetDiff(projectId, null, "nope.txt");
            // a.txt is modified but not staged, so its staged diff is the "unchanged" case and
            // must be empty rather than an error.
            var unchanged = await controller.GetDiff(projectId, null, "a.txt", staged: true);

            var notFound = Assert.IsType<NotFoundObjectResult>(missing.Result);
            Assert.Equal("FILE_NOT_FOUND", Assert.IsType<GitErrorResponse>(notFound.Value).Error.Code);
            Assert.Equal("", Assert.IsType<GitDiffDto>(Assert.IsType<OkObjectResult>(unchanged.Result).Value).Diff);
        });
    }

    [Fact]
    public async Task Git_requests_without_a_project_or_outside_it_are_rejected_before_git_runs()
    {
        await WithGitControllerAsync(async (controller, projectId) =>
        {
            // An empty project id is rejected with 400 before any repository lookup.
            var noProject = await controller.GetStatus(Guid.Empty, null);
            // A relative path climbing out of the project root is refused with a 400 whose body
            // names INVALID_GIT_STATUS_REQUEST.
            var outside = await controller.GetStatus(projectId, "../elsewhere");
            // A well-formed but unknown project id passes validation, and the failed lookup is
            // expected to surface as a 500.
            var unknownProject = await controller.StageAll(Guid.NewGuid(), null);

            Assert.Equal(400, Assert.IsType<BadRequestObjectResult>(noProject.Result).StatusCode);
            Assert.Contains("INVALID_GIT_STATUS_REQUEST", Assert.IsType<BadRequestObjectResult>(outside.Result).Value!.ToString());
            Assert.Equal(500, Assert.IsType<ObjectResult>(unknownProject.Result).StatusCode);
        });
    }

    /// <summary>
    /// Passes the controller and the stored project's Guid to the test body; everything created
    /// lives under one temporary root so a single recursive delete cleans up.
    /// </summary>
    private static async Task WithGitControllerAsync(Func<GitController, Guid, Task> test)
    {
        var root = Directory.CreateTempSubdirectory("web023-git-").FullName;
        try
        {
            var repository = Path.Combine(root, "repo");
            Directory.CreateDirectory(repository);
            Git(repository, "init", "--quiet");
            await File.WriteAllTextAsync(Path.Combine(repository, "a.txt"), "one\ntwo\n");
            Git(repository, "add", "a.txt");
            // The identity is passed with -c because no user config exists yet in the fresh
            // repository.
            Git(repository, "-c", "user.name=Test", "-c", "user.email=test@example.invalid", "commit", "--quiet", "-m", "first");
            // Stored in the repository config so the controller's later Commit call has an author
            // identity.
            Git(repository, "config", "user.name", "Test");
            Git(repository, "config", "user.email", "test@example.invalid");
            await File.WriteAllTextAsync(Path.Combine(repository, "a.txt"), "one\nthree\n");
            using var application = await DataTests.StartDataModulesAsync(Path.Combine(root, "calsabex.db"));
            using var scope = application.ServiceProvider.CreateScope();
            var projects = scope.ServiceProvider.GetRequiredService<IProjectRepository>();
            var project = new Project(ProjectId.New(), "Repo", repository, "demo");
            await projects.InsertAsync(project, autoSave: true);
            // The fake grain factory answers every GetGrain call with a fake IProjectGitGrain, so
            // GitAppService can be built without a running Orleans cluster.
            var grains = CalreroTaskSessionTests.Fake.Of<global::Orleans.IGrainFactory>(out var grainsFake);
            grainsFake.On["GetGrain"] = (_, _) => CalreroTaskSessionTests.Fake.Of<CalsaBex.Orleans.IProjectGitGrain>(out _);
            var gitAppService = new GitAppService(scope.ServiceProvider.GetRequiredService<IGitService>(), projects, grains);
            await test(new GitController(gitAppService, NullLogger<GitController>.Instance), project.Id.Value);
        }
        finally
        {
            // Pooled SQLite connections keep the database file open; clearing the pools first lets
            // Directory.Delete remove it.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(root, recursive: true);
        }
    }

    /// <summary>
    /// Runs git with each argument added to ArgumentList, so values with spaces need no quoting,
    /// and fails the test on any non-zero exit code.
    /// </summary>
    private static void Git(string workingDirectory, params string[] arguments)
    {
        var start = new System.Diagnostics.ProcessStartInfo("git") { WorkingDirectory = workingDirectory, RedirectStandardOutput = true, RedirectStandardError = true };
        arguments.ToList().ForEach(start.ArgumentList.Add);
        using var process = System.Diagnostics.Process.Start(start)!;
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
    }
}
