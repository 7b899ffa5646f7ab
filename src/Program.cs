/*
 * Entry point that acts only when the first argument is /Act, compared case-insensitively. It
 * holds a machine-wide named mutex so that only one instance proceeds. If the registry flag is
 * unset, it installs the certificate check, attempts activation and records success.
 */
using System.Threading;
using activation.eu.pelvovan.activation;
using Microsoft.Win32;
using NETWORKLIST;
using System.Management;


namespace activation
{
    class Program
    {
        static void Main(string[] args)
        {
            if(args.Length >= 1)
            {
             if(string.Compare(args[0], "/Act", true) == 0)//for activate
             {
                 string sMutex = "Global\\MutexForLaunchActivation";
                 bool bCreatedPrgMutex = false;
                 // The mutex is never released, so it stays owned until the process ends; a second
                 // launch gets bCreatedPrgMutex false and exits.
                 Mutex prgMutex = new Mutex(true, sMutex, out bCreatedPrgMutex);
                 if(!bCreatedPrgMutex)
                 { 
                     return;
                 }

                 snActivation myActivation = new snActivation();

                 if(!myActivation.IsActivated())
                 {
                    // Must precede DoActivate so the callback is already registered when the
                    // service calls are made.
                    myActivation.ValidCertiCheck();
                    if(myActivation.DoActivate())
                    {
                        myActivation.SetActivateStatus();
                        
                    }
                 }  
             }

            }

        }
    }
}
