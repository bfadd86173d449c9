// The web service's data types and the enums they use are the shared TorriDex.ServicePublics ones (and those of its
// base ZalmeliaClientServer.ServicePublicsBase); these names join them to the proxy (CyveNix.com.zalmelia.www) and its
// callers. Environment clashes with System.Environment, so the two proxy files alias it themselves.
global using CallerVersion = TorriDex.ServicePublics.CallerVersion;
global using CommsId = TorriDex.ServicePublics.CommsId;
global using CommsIdent = TorriDex.ServicePublics.CommsIdent;
global using CommsIdAndIdent = TorriDex.ServicePublics.CommsIdAndIdent;
global using EnvironmentBase = TorriDex.ServicePublics.EnvironmentBase;
global using ErrorFieldReasonPair = TorriDex.ServicePublics.ErrorFieldReasonPair;
global using PartnerInfo = TorriDex.ServicePublics.PartnerInfo;
global using PartnerInfo2 = TorriDex.ServicePublics.PartnerInfo2;
global using ActivityDetail = TorriDex.ServicePublics.ActivityDetail;
global using EndpointDetail = TorriDex.ServicePublics.EndpointDetail;
global using UserAtEndpoint = ZalmeliaClientServer.ServicePublicsBase.UserAtEndpoint;
global using CommsType = TorriDex.ServicePublics.CommsType;
global using ErrorField = TorriDex.ServicePublics.ErrorField;
global using ErrorReason = ZalmeliaClientServer.ServicePublicsBase.ErrorReason;
global using PartnerStatus = TorriDex.ServicePublics.PartnerStatus;
global using PermissionEnum = TorriDex.ServicePublics.PermissionEnum;
global using Priority = TorriDex.ServicePublics.Priority;
