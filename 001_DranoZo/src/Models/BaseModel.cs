namespace DranoZo.Models
{
    /// <summary>
    /// Base of every model stored in a local table; the repositories accept only these.
    /// </summary>
    public class BaseModel
    {
    }
}
