/*
 * Marks whether a value must be posted or may be left out.
 */
namespace Ralvira.Data
{
    public enum ValuePosting
    {
        Required,
        Optional
    }
}
