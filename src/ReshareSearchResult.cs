/*
 * A plain id and title pair, built from search matches.
 */
namespace RalbeTec.Reshare
{
    public class ReshareSearchResult
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public ReshareSearchResult()
        {
        }
    }
}
