/*
 * Carries an id and its new checked state when an item is toggled.
 */
namespace SmartManager.Model
{
    public class ResolutionToggledArgs
    {
        public int Id { get; set; }
        public bool Checked { get; set; }
    }
}
