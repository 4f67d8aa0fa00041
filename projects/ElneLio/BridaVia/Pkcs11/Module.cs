/*
 * Wraps a Pkcs11Module: the constructor is protected, so GetInstance, which rejects a null name,
 * is the public way in, and Initialize and Finalize_ pass straight through to the wrapped module.
 */
using System;
using BridaVia.Pkcs11.Wrapper;

namespace BridaVia.Pkcs11
{
	public class Module
	{
		private Pkcs11Module p11Module;

		protected Module(Pkcs11Module p11Module) : base()
		{
			this.p11Module = p11Module;
		}

		internal Pkcs11Module P11Module
		{
			get { return p11Module; }
		}

		public void Finalize_()
		{
			this.p11Module.Finalize_();
		}

		public static Module GetInstance(string moduleName)
		{
			if(moduleName == null)
			{
				throw new Exception("Argument \"pkcs11ModuleName\" must not be null.");
			}

			return new Module(Pkcs11Module.GetInstance(moduleName));
		}
		
		public void Initialize()
		{
			this.p11Module.Initialize();
		}
	}
}
