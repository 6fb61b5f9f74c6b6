/*
 * Three card colours, numbered by declaration order: Yellow 0, Green 1, Red 2.
 */
namespace CalraNex.Models;

public enum CardColour
{
    Yellow,
    Green,
    Red
}
