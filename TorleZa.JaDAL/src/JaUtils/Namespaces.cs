// Namespaces that files of this folder import and take nothing from; declared here so that their
// using directives resolve.
namespace TorleZa.JaDAL.Diag { }
namespace TorleZa.JaModel.DataAccessModel { }
namespace OnlineFramework.Repository { }
