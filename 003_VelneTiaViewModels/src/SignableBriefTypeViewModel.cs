/*
 * A brief type as a plain pair of id and name.
 */
namespace VelneTia.ViewModels
{
    public class SignableBriefTypeViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
