/*
 * Declares a contract that returns either a nullable list of Pokemondb records or a single
 * nullable record built from a string.
 */
using CalsaBex.Models;

namespace CalsaBex.DomainServices;

public interface IPokemonDb
{
    List<Pokemondb>? GetPokemondbs();
    Pokemondb? GetPokemondbData(string jsonContent);
}
