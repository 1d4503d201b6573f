/*
 * Loads dependency assemblies from resources embedded in this assembly when the runtime cannot
 * find them itself. EnsureHooked creates a single instance, and its constructor subscribes
 * OnAssemblyResolve to the current AppDomain's AssemblyResolve event. For each request the handler
 * takes the name before the first comma, hashes its UTF-16 bytes with MD5, and reads the manifest
 * resource named by a fixed prefix plus the Base64 of that hash. Loaded assemblies are cached by
 * short name in a Hashtable, and the handler returns null when nothing matches.
 */
namespace AssemblyResolving
{
    using System;
    using System.Text;
    using System.Resources;
    using System.Reflection;
    using Bootstrapping;
    using System.Collections;
    using System.IO;
    using System.Runtime.CompilerServices;

    internal class EmbeddedAssemblyResolver
    {
        /// <summary>
        /// The event delegate keeps a reference to this instance, so the instance lives as long as
        /// the AppDomain holds the subscription.
        /// </summary>
        public EmbeddedAssemblyResolver()
        {
                System.AppDomain domain=System.AppDomain.CurrentDomain;
                domain.AssemblyResolve +=
                    new System.ResolveEventHandler(OnAssemblyResolve);
        }

        private Hashtable loadedAssemblies;
        /// <summary>
        /// Guards EnsureHooked so that repeated calls neither build a second instance nor add a
        /// second subscription to the event.
        /// </summary>
        private static bool hooked = false;
        internal static void EnsureHooked()
        {
            if (hooked)
            {
                return;
            }
            hooked = true;
                
            new EmbeddedAssemblyResolver();
        }

        /// <summary>
        /// Synchronized locks on the instance, so concurrent resolve requests cannot race on the
        /// lazy Hashtable creation or on Add.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private System.Reflection.Assembly OnAssemblyResolve(Object sender,System.ResolveEventArgs args)
        {
            if (loadedAssemblies == null)
                loadedAssemblies = new Hashtable();
            // Check if the required assembly has been loaded previously...
            if (loadedAssemblies[GetShortName(args.Name.Trim())] == null )
            {
               try
                    {
                        System.Security.Cryptography.RSACryptoServiceProvider.UseMachineKeyStore = true;
                        System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.
                          MD5CryptoServiceProvider();
                        byte[] nameBytes = System.Text.Encoding.Unicode.GetBytes(GetShortName(args.Name.Trim()));
                        // The resource name depends on the exact bytes of the short name,
                        // including its case, so a resource only matches a request whose name
                        // spells it identically.
                        string resourceName="ELRETRA.ImageTransfer.Service.Interface.module."+Convert.ToBase64String(md5.ComputeHash(
                           nameBytes));
                       Stream input=typeof(EmbeddedAssemblyResolver).Assembly.GetManifestResourceStream(resourceName);

                        if (input != null)
                        {
                            try { 
                            BinaryReader reader = new BinaryReader(input);
                            // Rewinds the stream and reads its whole Length in a single call into
                            // a buffer of that size.
                            reader.BaseStream.Position = 0;
                            byte[] assemblyData = new byte[input.Length];

                            reader.Read(assemblyData, 0, assemblyData.Length);
                             reader.Close();
                           
                           
                            Assembly asm = Assembly.Load(assemblyData);
                            // The key comes from the loaded assembly's own name, not the requested
                            // one, so the lookup below only succeeds when the two short names
                            // agree.
                            loadedAssemblies.Add(GetShortName(asm.FullName.Trim()), asm);
                            }
                            catch
                            {
                            }
                        }
                    }

                catch (System.Exception)
                {
                }
            }
            // Any exception above is swallowed, so a missing or broken resource leaves the cache
            // empty and this part returns null, letting the runtime report its usual load failure.
            string assemblyName = "";
            string shortName;
            Assembly result = null;
            try
            {
                assemblyName = args.Name.Trim();
                shortName=GetShortName(assemblyName);
                if (loadedAssemblies[shortName] != null)
                    result = (Assembly)loadedAssemblies[shortName];
            }
            catch 
            { 
            }
            return result;
        }

        private string GetShortName(string s)
        {
            string u = s.Trim();
            int x = u.IndexOf(',');
            if (x >= 0)
                u = u.Substring(0, x);
            return u;
        }
    }
}
