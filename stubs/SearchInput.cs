// Stand-in for an outside package that can't be had here, written from its callers:
// the search that the controllers build from a WebInput and hand to the repository.
namespace WindnTrees.ICRUDS.Standard
{
    public class SearchInput
    {
        public SearchInput(WebInput webInput)
        {
        }
    }
}
