/*
 * Asks on the console, file by file, whether each change listed in a prompt message should be
 * applied, and returns the answers as a confirmation message with one entry per change, in the
 * same order. An answer of A or C stops the questions: every later change takes the same yes or no
 * without asking.
 */
using System;
using Mimedor.Eventing;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.SoftwareFactory.Engine.ChangeManagement
{
    public class InteractiveConsoleChangeManager : ChangeManagerBase
    {
        public InteractiveConsoleChangeManager(ISoftwareFactoryEventDispatcher eventDispatcher, ISolutionContext solutionContext, IOutputFileWatcher outputFileWatcher, IOutputLog outputLog)
            : base(eventDispatcher, solutionContext, outputFileWatcher, outputLog)
        {
        }

        public override ConfirmFileChangesMessage GetConfirmationsFromUser(PromptFileChangesMessage userPrompt)
        {
            ConfirmFileChangesMessage userResponse = new ConfirmFileChangesMessage();
            // Stays true until the user answers A or C. After that, the remembered response is
            // reused for every remaining change.
            bool askUser = true;
            var response = "y";
            Console.WriteLine("There were destructive code changes during the execution :");
            foreach (var changeItem in userPrompt.Changes)
            {
                Console.WriteLine(changeItem.ChangeType);
                Console.WriteLine(changeItem.FileName);
                if (askUser)
                {
                    Console.WriteLine("Perform change ? (Y)es/(N)o/Do (A)ll/(C)ancel");
                    // Input is trimmed and lowercased, so " Y " counts as "y".
                    response = Console.ReadLine().Trim().ToLower();
                    // Repeats the question until the input is one of the single letters y, n, a or
                    // c; for example, "yes" has length 3 and is asked again.
                    while (response.Length != 1 || !"ynac".Contains(response))
                    {
                        Console.WriteLine("Perform change ? (Y)es/(N)o/Do (A)ll/(C)ancel");
                        response = Console.ReadLine().Trim().ToLower();
                    };
                }
                else
                {
                    // Echoes the remembered answer so the console shows what was decided for this
                    // file.
                    Console.WriteLine(response);
                }
                switch (response)
                {
                    case "y":
                        userResponse.Confirmations.Add(new ChangeConfirmation(changeItem.FileName, true, false));
                        break;
                    case "n":
                        userResponse.Confirmations.Add(new ChangeConfirmation(changeItem.FileName, false, false));
                        break;
                    // Accepts this file and turns the response into "y", so the rest are accepted
                    // without asking.
                    case "a":
                        userResponse.Confirmations.Add(new ChangeConfirmation(changeItem.FileName, true, false));
                        response = "y";
                        askUser = false;
                        break;
                    // Rejects this file and turns the response into "n", so all remaining changes
                    // are rejected too.
                    case "c":
                        userResponse.Confirmations.Add(new ChangeConfirmation(changeItem.FileName, false, false));
                        response = "n";
                        askUser = false;
                        break;
                }
            }
            return userResponse;
        }
    }
}
