/*
 * Active or inactive state; the numbers 0 and 1 are fixed explicitly.
 */
namespace Ralvira.Data
{
    public enum RalviraStatus
    {
        Inactive = 0,
        Active = 1
    }
}
