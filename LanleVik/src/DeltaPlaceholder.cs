/*
 * Declares an empty public class with no members or behavior.
 */
namespace LanleVik
{
    public class DeltaPlaceholder
    {
    }
}
