using System;
using Xunit;

// The engine keeps static state (the physics world, the network, the game's instances): test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class WindowDomain
    {
        /// <summary>
        /// Runs a test that opens a game window in a domain of its own: xunit's domain has no entry
        /// assembly, and OpenTK then names the X11 window after the assembly the domain's name ends with.
        /// </summary>
        public static void Run(CrossAppDomainDelegate test)
        {
            // The domain is not unloaded: the game's threads keep it from unloading.
            AppDomain.CreateDomain(typeof(WindowDomain).Assembly.ManifestModule.Name, null, AppDomain.CurrentDomain.SetupInformation).DoCallBack(new Failure { Test = test }.Run);
        }

        // xunit's assertion exceptions do not cross domains: a failure comes back as its text.
        [Serializable]
        class Failure
        {
            public CrossAppDomainDelegate Test;

            public void Run()
            {
                try
                {
                    Test();
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }
    }
}
