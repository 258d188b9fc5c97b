// Namespaces of the product's other projects that only `using` lines of this project name.
namespace Common.Helpers { }
namespace Common.DictionaryServices { }
namespace Common.VPNAdminAPPServiceReference { }
namespace Common.Utilities { }
namespace Common.UserInformation { }
namespace Common.Serialization { }
namespace Common.Model.VPNAdminAPPModel { }
namespace Common.Model.Configuration { }
namespace Common.Messages { }
namespace Common.ConfigurationMaster { }
namespace Common.BLL { }
namespace VPN.Entity { }
