/// <summary>
/// Returns the base label followed by a space and toConcat.
/// </summary>
public class MiniGolfSetLabel : SetLabel
{
    public string       toConcat;

    protected override string GetLabel()
    {
        return string.Format("{0} {1}", base.GetLabel(), toConcat);
    }
}
