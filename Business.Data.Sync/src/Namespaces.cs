// Namespaces that files of this folder import and take nothing from; declared here so that their
// using directives resolve.
namespace Business.Data.Extension { }
namespace Business.Data.Extensions { }
namespace Business.Data.BTRSupport { }
namespace Business.Data.MasterTable { }
namespace BusinessData.MasterTable { }
namespace Business.Data.Accounting.Synchronize { }
namespace Business.Data.Helpers.Security { }
namespace Business.Data.Import { }
namespace Business.Data.SyncManager.Synchronize { }
namespace Business.Data.Synchronize_2017 { }
namespace Business.Data.Sync.Properties { }
namespace JaModel.JaSyncConfiguration.ProvidersFilters { }
namespace JaModel.JaMdmFilters { }
