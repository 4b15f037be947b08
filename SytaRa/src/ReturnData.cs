namespace SytaRa
{
    /// <summary>
    /// The names the registration service lists.
    /// </summary>
    public class ReturnData
    {
        public string[] Name;
    }
}
