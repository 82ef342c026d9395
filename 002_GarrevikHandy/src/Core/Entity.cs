/*
 * The entity package as a content type; ContentTypeFactory names it by an alias and reads
 * packages through its IEntityReader.
 */
namespace Garrevik.Handy.Entities
{
	public class Entity
	{
	}
}
