/*
 * Defines an internal four-value category enum whose default, zero value is Main.
 */
namespace CrewAwards;

internal enum Kind { Main, Praise, Neutral, Joke }
