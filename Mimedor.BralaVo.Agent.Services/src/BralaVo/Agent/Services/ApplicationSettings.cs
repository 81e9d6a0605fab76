/*
 * Holds one settable server address string, with no default or validation.
 */
namespace Mimedor.BralaVo.Agent.Services
{
    public class ApplicationSettings
    {
        public string ServerAddress { get; set; }
    }
}
