// Namespaces that files of this folder import and take nothing from; declared here so that their
// using directives resolve.
namespace JaUtils.Web.Cookies { }
namespace WcfCore.Helpers { }
namespace Cyvelix.Core.Data { }
