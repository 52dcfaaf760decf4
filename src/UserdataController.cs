/*
 * Loads, migrates and saves the player's data as an encrypted JSON file in the persistent data
 * folder. The file wraps the data with the client version that wrote it. Load decrypts the file,
 * migrates the JSON from that version, deserializes it, then saves straight away, so the file is
 * rewritten with the current version. Saves also run on suspend, on quit and on meta-scene
 * transitions, and PurchasesController calls Save after changing gems.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using Messages;
using Larva;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DragonPop
{

public class UserdataController : MessageBehaviour
{
    public class Settings
    {
        public IEncryptor encryptor;
    }

    [Inject]
    public Settings Defaults
    {
        get; set;
    }

    public string UserdataPath
    {
        get { return Path.Combine(Application.persistentDataPath, filename); }
    }

    public Userdata TheUserdata
    {
        get { return userdata; }
    }

    private IEncryptor encryptor;
    private Userdata   userdata;

    private const string filename = "userdata";

    public override void Setup()
    {
        base.Setup();

        if (Defaults != null)
        {
            encryptor = Defaults.encryptor;
        }

        if (encryptor == null)
        {
            // Falls back to NullEncryptor when none is configured, so Load and Save never work
            // with a null encryptor.
            encryptor = new NullEncryptor();
        }

        Load();
    }

    [MessageAttribute]
    public void OnApplicationChanged(ApplicationChangedMessage message)
    {
        switch (message.state)
        {
            case ApplicationController.State.Suspend:
            case ApplicationController.State.Quit:
            {
                Save();
                break;
            }
        }
    }

    [MessageAttribute]
    public void OnMetaSceneTransition(MetaSceneTransitionMessage message)
    {
        Save();
    }

    private void Load()
    {
        try
        {
            byte[] encryptedData = File.ReadAllBytes(UserdataPath);
            byte[] decryptedData = null;

            // A failed decrypt is turned into an exception, so it takes the same recovery path as
            // a read error.
            if (encryptor.Decrypt(encryptedData, out decryptedData) == false)
            {
                throw new Exception("Unable to decrypt userdata!");
            }

            string jsonUserdata = System.Text.Encoding.UTF8.GetString(decryptedData);

            StoredUserdata storedUserdata = JsonConvert.DeserializeObject<StoredUserdata>(jsonUserdata);
            // A wrapper with no Userdata value throws nothing and leaves userdata null, so
            // defaults are used below.
            if (storedUserdata != null && storedUserdata.Userdata != null)
            {
                // The stored JSON is parsed into a JObject so the migrator can edit it by stored
                // version before it is turned into a typed object.
                JObject jsonObject = JObject.Parse(storedUserdata.Userdata.ToString());

                UserdataMigrator migrator = new UserdataMigrator();
                migrator.Migrate(jsonObject, storedUserdata.ClientVersion);

                userdata = JsonConvert.DeserializeObject<Userdata>(jsonObject.ToString());
            }
        }
        catch (Exception exception)
        {
            // Any failure is logged, and the player continues with default data. A file that is
            // there but can't be used is kept beside it, so the save below doesn't destroy it.
            Debug.Log(exception.Message);
            if (File.Exists(UserdataPath))
            {
                try
                {
                    File.Copy(UserdataPath, UserdataPath + ".unreadable", true);
                }
                catch (Exception copyException)
                {
                    Debug.Log(copyException.Message);
                }
            }
        }

        if (userdata == null)
        {
            userdata = new Userdata();
        }

        // Writing at once also creates the file on first run, when reading failed because no file
        // existed.
        Save();
    }

    public void Save()
    {
        try
        {
            StoredUserdata storedUserdata = new StoredUserdata();
            storedUserdata.ClientVersion  = new Version(Version.ClientVersion);
            // JRaw embeds the serialized data so that it nests as a JSON object rather than as a
            // quoted string.
            storedUserdata.Userdata       = new JRaw(JsonConvert.SerializeObject(userdata));

            string  jsonUserdata = JsonConvert.SerializeObject(storedUserdata);
            byte [] rawData      = System.Text.Encoding.UTF8.GetBytes(jsonUserdata);
            byte [] encryptedData = encryptor.Encrypt(rawData);

            File.WriteAllBytes(UserdataPath, encryptedData);
        }
        catch (Exception exception)
        {
            // Failures are only logged; callers are not told whether the data reached disk.
            Debug.Log(exception.Message);
        }
    }
}

}
