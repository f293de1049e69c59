/*
 * License tiers; by declaration order Free is 0 and Pro is 1.
 */
namespace CalsaBex.Application.Contracts.Dto;

public enum LicenseVersionType
{
    Free,
    Pro,
}
