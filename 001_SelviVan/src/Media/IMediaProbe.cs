/*
 * Declares one operation that reads media details from a file path.
 */
namespace SelviVan.Media;

public interface IMediaProbe
{
    MediaInfo Probe(string path);
}
