/*
 * Holds a command's result and whether processing it raised an error.
 */
namespace POPsService.Models
{
    public class Response
    {
        public bool CommandProcessError { get; set; }
        public object CommandResult { get; set; }
    }
}
