/*
 * Body of the usage call; update equal to 1 means success.
 */
namespace SmartProfiles
{
    public class ApiResponseUsage
    {
        public int update { get; set; }
    }
}
