/*
 * Plain stand-in for NetFwTypeLib, the COM type library of the Windows firewall, which no registry
 * serves: the interfaces the Windows network device manager (020) reads the firewall state
 * through. The firewall is the Windows host's; this host has no "HNetCfg.FwMgr" class, so the
 * manager's COM lookup finds none and reports the state as unknown.
 */
namespace NetFwTypeLib
{
    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    public interface INetFwProfile
    {
        bool FirewallEnabled { get; set; }
    }
}
