/*
 * Seeds projects from the configured seed project options whenever the data seeder runs. Each
 * configured entry becomes a new Project with a freshly generated id, and it is inserted only if
 * no stored project already has the same path. A missing or empty list seeds nothing, and running
 * the seeder again adds no duplicate paths.
 */
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using CalsaBex.Data.Relational;
using CalsaBex.DomainServices;
using CalsaBex.Models;

namespace CalsaBex.Data.EntityFrameworkCore;

public class PCodeDataSeedContributor : IDataSeedContributor, ITransientDependency
{
    private readonly IProjectRepository _projectRepository;
    private readonly ILogger<PCodeDataSeedContributor> _logger;
    private readonly IOptions<SeedProjectOptions> _options;

    public PCodeDataSeedContributor(IProjectRepository projectRepository, ILogger<PCodeDataSeedContributor> logger, IOptions<SeedProjectOptions> options)
    {
        _projectRepository = projectRepository;
        _logger = logger;
        _options = options;
    }

    public async Task SeedAsync(DataSeedContext context)
    {
        _logger.LogInformation("Starting database seeding...");

        await SeedProjectsAsync();

        _logger.LogInformation("Database seeding completed");
    }

    private async Task SeedProjectsAsync()
    {
        var projects = GetProjectsToSeed();

        foreach (var project in projects)
        {
            await InsertProjectIfNotExists(project);
        }

        // The count covers every configured entry, including ones that already existed, so it is
        // not the number inserted.
        _logger.LogInformation("Processed {ProjectCount} projects", projects.Count);
    }

    private List<Project> GetProjectsToSeed()
    {
        if (_options.Value.Projects != null && _options.Value.Projects.Count > 0)
        {
            _logger.LogInformation("Seeding {ProjectCount} projects from configuration", _options.Value.Projects.Count);

            // Ids are generated anew on each run, so the path, not the id, identifies a seeded
            // project.
            return _options.Value.Projects
                .Select(p => new Project(ProjectId.New(), p.Name, p.Path, p.Description))
                .ToList();
        }

        _logger.LogInformation("No seed projects configured in SeedProjects section. Skipping project seeding.");
        return new List<Project>();
    }

    private async Task InsertProjectIfNotExists(Project project)
    {
        // Matching uses Path alone, so a stored project with that path is left unchanged even if
        // its name or description differs in configuration.
        var existing = await _projectRepository.FindAsync(p => p.Path == project.Path);
        if (existing == null)
        {
            await _projectRepository.InsertAsync(project);
            _logger.LogInformation("Inserted project: {ProjectName}", project.Name);
        }
        else
        {
            _logger.LogInformation("Project already exists: {ProjectName}", project.Name);
        }
    }
}
