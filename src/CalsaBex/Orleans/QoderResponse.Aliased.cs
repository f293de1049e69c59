namespace CalsaBex.Orleans;

/// <summary>
/// Wraps the result of executing a Qoder executor command within the cluster.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.Dto.QoderResponse")]
public class QoderResponse : ExecutorResponse;
