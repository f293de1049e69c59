namespace CalsaBex.Application.Contracts.Dto.DataManagement;

[GenerateSerializer]
public class ImageStorageFileQueryRequestDto
{
}

[GenerateSerializer]
public class ImageStorageOverviewDto
{
}

[GenerateSerializer]
public class ImageStorageFileSummaryDto
{
}

[GenerateSerializer]
public class ImageStorageFileDetailDto
{
}

[GenerateSerializer]
public class ImageStorageDeleteResultDto
{
}

[GenerateSerializer]
public class ImageStorageBulkDeleteResultDto
{
}
