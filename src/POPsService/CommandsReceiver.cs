/*
 * Dispatches a request by exact command name, passing its first data item as a string to
 * clsDBProcess.DBSelect or DBExec and wrapping the result, and turns an unknown name or any
 * exception into a response flagged as an error.
 */
using System;
using POPsService.Models;
using ZENMETOR.Util;

namespace POPsService
{
    public class CommandsReceiver
    {
        public Response ProcessCommand(Request request)
        {
            try
            {
                if (request.CommandName == "DBSelect")
                    return new Response { CommandResult = clsDBProcess.DBSelect((string)request.CommandData[0], true) };
                if (request.CommandName == "DBExec")
                    return new Response { CommandResult = clsDBProcess.DBExec((string)request.CommandData[0], true) };
                return new Response { CommandProcessError = true, CommandResult = "Unknown command " + request.CommandName };
            }
            catch (Exception ex)
            {
                POPsService.WriteLog(ex.ToString());
                // The full exception text goes to the log, but the caller sees only its message.
                return new Response { CommandProcessError = true, CommandResult = ex.Message };
            }
        }
    }
}
