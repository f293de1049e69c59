/*
 * Lists three choices for assigning avatars during batch hero creation; FixedSeries is the default
 * value zero.
 */
using System;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

public enum BatchCreateHeroAvatarStrategy
{
    FixedSeries,
    Random,
    SharedCustomAvatar
}
