// Stand-in for the firmware's message catalogue: the LAN command errors, whose names are their messages.
namespace Agilent.SA.MessageCatalog.files.SystCommLanErrors
{
    public enum SystCommLanErrors
    {
        BadLanAddressFormat, BadLanDefGateway, BadLanSubnetMask, CannotGetDns, LanAddressCannotGet,
        LanAddressDataNotAvailable, LanNoAdapter, WmiBadIpAddress, WmiBadSubnetMask, WmiCallNotImplemented,
        WmiCannotModifyLoopback, WmiCannotRenewManual, WmiCannotRenewWhenDisabled, WmiClusterNotSupported,
        WmiGatewayInvalid, WmiGatewayUnreachable, WmiIntRouterPortInvalid, WmiInvalidArpCacheTimeouts,
        WmiInvalidEnableRouterParam, WmiInvalidGeneralParameters, WmiInvalidIPXNetNumber, WmiInvalidLoadBalanceWeights,
        WmiInvalidParamForProtocol, WmiInvalidTcpPort, WmiIpSecAlternateFilterConfigFailed, WmiIpSecInformationRetrieveFailed,
        WmiIpSecPrimaryFilterConfigFailed, WmiLocalSubnetInvalid, WmiNameServerRestoreFailed, WmiPermanentDataCorrupt,
        WmiSubnetsCannotDiffer, WmiTcpFilteringConfigFailed, WmiTcpIllegalWithHost, WmiUpdateRegistryFailed,
        WmiValueOutOfRange, WmiWinsConfigurationInvalid, WmiWinsConfigurationNotAllowed, WmiWinsNotConfigured,
        WmiWinsPasswordDmoExpired, WmiWinsPushNotificationFailed, WmiWinsTransferAuthFailed,
    }
}
