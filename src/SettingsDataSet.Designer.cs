using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Data;
using System.Drawing.Imaging;
using System.Resources;
using ShotOnDesktop;

public class SettingsDataSet : DataSet
{
	
	
	private string settingsFileField;
	
	public SourceFrameSetCoder CurrentImageTable;
	
	public SourceFrameSetCoder AppSettingsTable;
	
	private bool loadedField;
	
	
    public SettingsDataSet(string Name) : 
            base(Name)
    {
        string directory = null;
        bool succeeded = false;
        try
        {
            this.settingsFileField = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Magibead.com\ShotOnDesktop\ShotOnDesktop-Settings.xml";
            if (!File.Exists(this.settingsFileField))
            {
                try
                {
                    directory = Path.GetDirectoryName(this.settingsFileField);
                    Directory.CreateDirectory(directory);
                }
                catch (Exception)
                {
                }
            }
            this.CurrentImageTable = new SourceFrameSetCoder("CurrentImage", "FileName|FrameFileName|Caption", "String|String|String");
            this.Tables.Add(this.CurrentImageTable);
            this.AppSettingsTable = new SourceFrameSetCoder("AppSettings", "PosX|PosY|Width|Height|Opacity|Distance|Preferences|UserName|UserCode", "Int32|Int32|Int32|Int32|Byte|Int32|Byte|String|String");
            this.Tables.Add(this.AppSettingsTable);
            this.loadedField = false;
            succeeded = true;
        }
        finally
        {
            if (!succeeded)
                base.Dispose(true);
        }
    }
	
	
    public bool Load()
    {
        return this.Load(this.settingsFileField);
    }
	
	
    public bool Load(string Value)
    {
        this.loadedField = false;
        bool result;
        try
        {
            this.CurrentImageTable.Clear();
            this.AppSettingsTable.Clear();
            base.ReadXml(Value);
            if (this.AppSettingsTable.Rows.Count == 0)
            {
                result = false;
            }
            else if (this.CurrentImageTable.Rows.Count == 0)
            {
                result = false;
            }
            else
            {
                this.loadedField = true;
                result = true;
            }
        }
        catch (Exception)
        {
            result = false;
        }
        return result;
    }

    public bool Save()
    {
        return this.Save(this.settingsFileField);
    }

    public bool Save(string Value)
    {
        bool result;
        try
        {
            base.WriteXml(Value);
            result = true;
        }
        catch (Exception)
        {
            result = false;
        }
        return result;
    }

    public Point GetLocation()
    {
        Point result;
        try
        {
            int cw = (int)this.AppSettingsTable.Rows[0]["PosX"];
            int cb = (int)this.AppSettingsTable.Rows[0]["PosY"];
            result = new Point(cw, cb);
        }
        catch (Exception)
        {
            result = new Point(0, 0);
        }
        return result;
    }

    public Size GetSize()
    {
        Size result;
        try
        {
            int cw = (int)this.AppSettingsTable.Rows[0]["Width"];
            int cb = (int)this.AppSettingsTable.Rows[0]["Height"];
            result = new Size(cw, cb);
        }
        catch (Exception)
        {
            result = new Size(418, 418);
        }
        return result;
    }

    public string GetFileName()
    {
        string result;
        try
        {
            result = (string)this.CurrentImageTable.Rows[0]["FileName"];
        }
        catch (Exception)
        {
            result = "";
        }
        return result;
    }

    public string GetFrameFileName()
    {
        string result;
        try
        {
            result = (string)this.CurrentImageTable.Rows[0]["FrameFileName"];
        }
        catch (Exception)
        {
            result = "";
        }
        return result;
    }

    public string GetCaption()
    {
        string result;
        try
        {
            result = (string)this.CurrentImageTable.Rows[0]["Caption"];
        }
        catch (Exception)
        {
            result = "";
        }
        return result;
    }

    public byte GetOpacity()
    {
        byte result;
        try
        {
            result = (byte)this.AppSettingsTable.Rows[0]["Opacity"];
        }
        catch (Exception)
        {
            result = 255;
        }
        return result;
    }

    public int GetDistance()
    {
        int result;
        try
        {
            result = (int)this.AppSettingsTable.Rows[0]["Distance"];
        }
        catch (Exception)
        {
            result = 0;
        }
        return result;
    }

    public byte GetPreferences()
    {
        byte result;
        try
        {
            result = (byte)this.AppSettingsTable.Rows[0]["Preferences"];
        }
        catch (Exception)
        {
            result = 0;
        }
        return result;
    }

    public void SetAppSettings(Form value, byte opacity, int distance, byte preferences)
    {
        DataRow row = null;
        this.AppSettingsTable.Clear();
        row = this.AppSettingsTable.NewRow();
        row["PosX"] = value.DesktopLocation.X;
        row["PosY"] = value.DesktopLocation.Y;
        row["Width"] = value.DesktopBounds.Width;
        row["Height"] = value.DesktopBounds.Height;
        row["Opacity"] = opacity;
        row["Distance"] = distance;
        row["Preferences"] = preferences;
        row["UserName"] = "Freemium user";
        row["UserCode"] = "<USER_CODE>";
        this.AppSettingsTable.Rows.Add(row);
    }

    public void SetCurrentImage(ImageHolder value)
    {
        DataRow row = null;
        this.CurrentImageTable.Clear();
        row = this.CurrentImageTable.NewRow();
        row["FileName"] = value.FileName;
        row["FrameFileName"] = value.WatermarkFilename;
        row["Caption"] = value.CaptionText;
        this.CurrentImageTable.Rows.Add(row);
    }

    public bool IsLoaded()
    {
        return this.loadedField;
    }
}
