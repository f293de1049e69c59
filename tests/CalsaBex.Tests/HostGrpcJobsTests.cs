using CalsaBex.HttpApi.GrpcContracts.SystemInfo.V1;
using Xunit;

namespace CalsaBex.Tests;

[Collection(HostCollection.Name)]
public class HostGrpcJobsTests(HostFixture host)
{
    [Fact]
    public async Task System_info_serves_the_configured_document_subject_themes()
    {
        var info = await host.CallAsync<GetSystemInfoResponse>("tallatia.system_info.v1.SystemInfoService/GetSystemInfo", new GetSystemInfoRequest());

        Assert.NotEmpty(info.DocumentSubjectThemes);
        Assert.Contains(info.DocumentSubjectThemes, theme => theme.Id == info.DefaultDocumentSubjectThemeId);
    }
}
