// Stand-in for the Prism.Common and Prism.AppModel namespaces: the app imports them and uses nothing in them,
// so each holds only a placeholder type that lets the using directives compile.
namespace Prism.Common
{
    static class NamespacePlaceholder
    {
    }
}

namespace Prism.AppModel
{
    static class NamespacePlaceholder
    {
    }
}
