/*
 * Records one attempt to change a user license's status as a fixed row: the public constructor
 * takes the license it belongs to, the action, the status before and after, the server type,
 * whether it worked and any error text. It stamps the time itself. Every property has a private
 * setter, so values are set once here or by the parameterless constructor.
 */
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Models.License;

public class LicenseActivationHistory
{
    [Required]
    public Guid Id { get; private set; }

    [Required]
    public Guid UserLicenseId { get; private set; }

    [Required]
    [MaxLength(50)]
    public string ActionType { get; private set; } = "";

    [MaxLength(50)]
    public string PreviousStatus { get; private set; }

    [MaxLength(50)]
    public string NewStatus { get; private set; }

    [MaxLength(50)]
    public string ServerType { get; private set; }

    [Required]
    public bool Success { get; private set; }

    [MaxLength(1000)]
    public string? ErrorMessage { get; private set; }

    [Required]
    public DateTime CreatedAt { get; private set; }

    // Navigation property
    public UserLicense? UserLicense { get; private set; }

    // Private constructor for EF Core
    private LicenseActivationHistory() { }

    public LicenseActivationHistory(
        Guid id,
        Guid userLicenseId,
        string actionType,
        string previousStatus,
        string newStatus,
        string serverType,
        bool success,
        string? errorMessage = null)
    {
        Id = id;
        UserLicenseId = userLicenseId;
        ActionType = actionType;
        PreviousStatus = previousStatus;
        NewStatus = newStatus;
        ServerType = serverType;
        Success = success;
        ErrorMessage = errorMessage;
        // The timestamp comes from the clock in UTC at construction rather than from a parameter,
        // so callers cannot choose an entry's time.
        CreatedAt = DateTime.UtcNow;
    }
}
