/// <summary>
/// Holds one trial's protocol and target pattern, both settable after construction; toString
/// returns them as text of the form "Protocol=…,TargetPattern=…".
/// </summary>
public class Trial
{
    public Trial(PieGraphMfssvepValidate.Protocol protocol, PieGraphMfssvepValidate.TargetPattern targetPattern)
    {
        Protocol = protocol;
        TargetPattern = targetPattern;
    }

    public PieGraphMfssvepValidate.Protocol Protocol
    {
        get;
        set;
    }

    public PieGraphMfssvepValidate.TargetPattern TargetPattern
    {
        get;
        set;
    }

    public string toString()
    {
        return "Protocol=" + Protocol + ",TargetPattern=" + TargetPattern;
    }
}
