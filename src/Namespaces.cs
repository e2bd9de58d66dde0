// Namespaces that GameManager, BugReport and UGUIHelper import but take nothing from; an empty
// declaration is enough for their using directives.
namespace LinqTools
{
}

namespace ConfigAsset
{
}

namespace EntityCom
{
}

namespace LuaFramework
{
}
