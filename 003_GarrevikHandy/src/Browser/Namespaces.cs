/*
 * Namespaces the client's files import that hold nothing they use.
 */
namespace Garrevik.Handy.ClassGetter
{
}

namespace Garrevik.Handy.Console
{
}

namespace Garrevik.Handy.Data
{
}
