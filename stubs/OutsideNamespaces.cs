// Stand-in for two namespaces of outside code that cannot be had here: the MvcPaging package
// (not served by NuGet here) and the Website library. EntityController.ListTeacherAndRate.cs names both in
// `using` lines but calls none of their members, so each is an empty namespace declaration.
namespace MvcPaging
{
}

namespace Website
{
}
