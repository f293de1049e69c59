/*
 * Picks a task hero either as the first candidate or at random.
 */
using System;
using CalsaBex.Orleans;

namespace CalsaBex.Web.Controllers;

public enum CalreroTaskHeroSelectionMode
{
    First,
    Random,
}
