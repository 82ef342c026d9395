/*
 * Reads an entity package (the server's entity content type) into its list of items; the client
 * hands its reader to ContentTypeFactory.
 */
using System.Collections;
using System.IO;

namespace Garrevik.Handy.Core
{
	public interface IEntityReader
	{
		IList read(Stream stream);
	}
}
