/*
 * Declares an empty public class with no members.
 */
namespace CVManaged
{
    public class JobManagerHelperManaged
    {
    }
}
