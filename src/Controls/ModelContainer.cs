namespace Aquarel_plus.Controls
{
    /// <summary>
    /// The container of one set of values of a recording (see MainViewModel.DataEntry).
    /// </summary>
    public class ModelContainer
    {
    }
}
