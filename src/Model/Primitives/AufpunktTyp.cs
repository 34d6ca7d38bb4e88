/*
 * Sorts an Aufpunkt, through IAufpunkt.Typ, into one of four kinds.
 */
namespace RALRAREX.Application.Model.Primitives
{
    public enum AufpunktTyp
    {
        Personal,
        Gerät,
        Bevölkerung,
        sonstiges
    }
}
