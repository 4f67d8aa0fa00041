/*
 * Holds the settings for working with a PKCS#11 module loaded from a named library: which
 * attribute keys are searched by, a key type code, the hash and sign mechanism codes, and the
 * session handle, PIN and handle type. Every constructor first gets the module through GetInstance
 * and calls Initialize, and the finalizer calls Finalize_ on it. The three- and five-argument
 * constructors translate the search and key codes and throw on any value they do not accept. The
 * remaining interface members return fixed empty or zero values.
 */
using System;
using System.Security.Permissions;
using System.Security;

namespace ElneLio
{
  [global::System.Serializable]
  public class PKCS11ProviderConnectionParams : EvdeLia.IProviderParams
  {
    /// <summary>
    /// Starts as SIGNING; no constructor changes it, and Clone copies it.
    /// </summary>
    private EvdeLia.HANDLE_TYPE _handle_Type = EvdeLia.HANDLE_TYPE.SIGNING;
    private string _pin = string.Empty;

    internal byte[] own_ID_arr;
    internal BridaVia.Pkcs11.Wrapper.Pkcs11Module module;
    /// <summary>
    /// Stays at the enum's zero value when built with the one-argument constructor.
    /// </summary>
    internal BridaVia.Pkcs11.Wrapper.CKA searchWith;
    internal uint keyType;
    /// <summary>
    /// Both mechanism codes stay 0 unless the three- or five-argument constructor sets them.
    /// </summary>
    internal uint mechSign;
    internal uint mechHash;
    /// <summary>
    /// OptionalField lets data serialized without this field still deserialize; the field is then
    /// null, which Clone handles with its fallback path.
    /// </summary>
    [System.Runtime.Serialization.OptionalField]
    private string _dllName;

    ~PKCS11ProviderConnectionParams()
    {
      // The check guards against calling Finalize_ when no module was ever assigned.
      if (module != null)
        module.Finalize_();
    }

    /// <summary>
    /// Stays 0 until a value is assigned through SessionHandle.
    /// </summary>
    internal uint hs = 0;
    public uint SessionHandle
    {
      get { return hs; }
      set {
        hs = value;
      }
    }

    #region IProviderParams Members

    public string ProviderName
    {
      get { return string.Empty; }
    }

    public int ProviderType
    {
      get { return 0; }
    }

    public string Type
    {
      get { return string.Empty; }
      // The setter discards its value, so Type always reads as empty, including after Clone
      // assigns it.
      set { }
    }

    public EvdeLia.HANDLE_TYPE Handle_Type
    {
      get { return _handle_Type; }
      set {
        _handle_Type = value;
      }
    }

    public int AlgID
    {
      get { return 0; }
    }

    public string PIN
    {
      get { return _pin; }
      set {
        _pin = value;
      }
    }

    public PKCS11ProviderConnectionParams(string dllName)
    {
      _dllName = dllName;
      module = BridaVia.Pkcs11.Wrapper.Pkcs11Module.GetInstance(dllName);
      module.Initialize();
    }

    public PKCS11ProviderConnectionParams(string dllName, uint paramSearch)
    {
      _dllName = dllName;

      module = BridaVia.Pkcs11.Wrapper.Pkcs11Module.GetInstance(dllName);
      module.Initialize();

      // paramSearch is cast as given, with no check, and keyType and both mechanisms stay 0.
      searchWith = (BridaVia.Pkcs11.Wrapper.CKA)paramSearch;
    }

    public PKCS11ProviderConnectionParams(string dllName, uint paramSearch, uint paramKey)
    {
      _dllName = dllName;

      module = BridaVia.Pkcs11.Wrapper.Pkcs11Module.GetInstance(dllName);
      module.Initialize();

      keyType = paramKey;
      // For example, 3 selects LABEL and 0x102 selects ID; any other value, such as 1, throws
      // after the module has already been initialized.
      if (paramSearch == 3u)
        searchWith = BridaVia.Pkcs11.Wrapper.CKA.LABEL;
      else if (paramSearch == 0x102u)
        searchWith = BridaVia.Pkcs11.Wrapper.CKA.ID;
      else
        throw new Exception("Wrong input parameters");
      // Key types 1 and 2 get fixed mechanism pairs, and anything else throws.
      if (keyType == 1)// RSA
        {
        mechHash = 0x80420021u;
        mechSign = 0x80420031u;
        }
      else if (keyType == 2)// ECDSA
        {
        mechHash = 0x220;
        mechSign = 1u;
      }
      else
        throw new Exception("Wrong input parameters");
    }

    /// <summary>
    /// Allows to initialize one mechanism for hashing and different mechanism for signing
    /// </summary>
    public PKCS11ProviderConnectionParams(string dllName, uint paramSearch, uint paramKey, uint mechForSign, uint mechForHash)
    {
      _dllName = dllName;

      module = BridaVia.Pkcs11.Wrapper.Pkcs11Module.GetInstance(dllName);
      module.Initialize();

      keyType = paramKey;
      if (paramSearch == 3u)
        searchWith = BridaVia.Pkcs11.Wrapper.CKA.LABEL;
      else if (paramSearch == 0x102u)
        searchWith = BridaVia.Pkcs11.Wrapper.CKA.ID;
      else
        throw new Exception("Wrong input parameters");
      if (keyType == 1)// RSA
      {
        mechHash = 0x80420021u;
        mechSign = 0x80420031u;
      }
      else if (keyType == 2)// ECDSA
      {
        mechHash = 0x220;
        mechSign = 1u;
      }
      else if (keyType == 3)// provided by caller
      {
        // Only key type 3 takes the caller's mechanisms; for types 1 and 2, mechForSign and
        // mechForHash are ignored.
        mechHash = mechForHash;
        mechSign = mechForSign;
      }
      else
        throw new Exception("Wrong input parameters");
    }

    EvdeLia.IProviderParams EvdeLia.IProviderParams.ASKDevicePasswordCreateKey(string[] ignoreAlias, int keyLength)
    {
      // This carrier creates no keys and returns null to the caller.
      return null;
    }

    EvdeLia.IProviderParams EvdeLia.IProviderParams.Clone()
    {
      // The clone loads the library this instance was built with, or this fixed path if that is
      // not known, with the same search and mechanisms; like the other carriers' clones, it starts
      // with no session, key id or PIN.
      var pars = new PKCS11ProviderConnectionParams(_dllName ?? "C:\\Program Files\\DALDEVIK Software\\CryptoProvider\\Providers#11\\dispatch.dll");
      pars.Handle_Type = Handle_Type;
      pars.Type = Type;
      pars.searchWith = searchWith;
      pars.keyType = keyType;
      pars.mechSign = mechSign;
      pars.mechHash = mechHash;
      return pars;
    }

    public EvdeLia.IAuthNKIRemoting Func
    {
      get
      {
        // Every instance returns the same static PKCS11Provider.ModNki.
        return PKCS11Provider.ModNki;
      }
    }

    #endregion
  }
}
