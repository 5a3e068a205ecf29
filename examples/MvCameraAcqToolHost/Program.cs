// Does the vision host's part for MvCameraAcqTool and no more: creates the tool, or loads it from
// the tool file named on the command line when that file exists; gets the edit control named by
// the tool's [Editor] attribute; sets its Subject; shows it in a window; and saves the tool to the
// named file when the window closes.
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Cognex.VisionPro;
using Cognex.VisionPro.Implementation;
using AcqTool = MvCameraAcqTool.MvCameraAcqTool;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: mono MvCameraAcqToolHost.exe TOOLFILE");
            return 2;
        }
        string path = args[0];
        CogToolBase tool;
        if (File.Exists(path))
        {
            using (var file = File.OpenRead(path))
                tool = (CogToolBase)new BinaryFormatter().Deserialize(file);
        }
        else
        {
            tool = new AcqTool();
        }

        var editor = (CogToolEditControlBaseV2)TypeDescriptor.GetEditor(tool, typeof(Control));
        editor.Subject = tool;
        editor.Dock = DockStyle.Fill;
        var form = new Form { Text = "MvCameraAcqTool - " + path, ClientSize = editor.Size };
        form.Controls.Add(editor);
        Application.Run(form);

        using (var file = File.Create(path))
            new BinaryFormatter().Serialize(file, tool);
        tool.Dispose();
        return 0;
    }
}
