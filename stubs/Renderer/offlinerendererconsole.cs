// Stand-in for the Visualize offline renderer (offlinerendererconsole.exe): a renderer is not rebuilt
// here. It reads the arguments the benchmark passes and, for a project file that exists, writes a
// blank W x H placeholder image for -out <folder>\<name>.jpg as <folder>\<name>/<name>.jpg.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

static class OfflineRendererConsole
{
    static int Main(string[] args)
    {
        int width = 0, height = 0, frames = 1;
        string project = null, output = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "-res")
            {
                width = int.Parse(args[++i]);
                height = int.Parse(args[++i]);
            }
            else if (args[i] == "-file")
                project = args[++i];
            else if (args[i] == "-out")
                output = args[++i];
            else if (args[i] == "-frames")
                frames = int.Parse(args[++i]);
        }
        if (project == null || output == null || !File.Exists(project))
        {
            Console.Error.WriteLine("Project not found: " + project);
            return 1;
        }
        // The output path is a Windows path; the image goes into a folder named after it.
        string folder = Path.ChangeExtension(output, null);
        string name = output.Substring(output.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        Directory.CreateDirectory(folder);
        using (Bitmap image = new Bitmap(width, height))
        {
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.Black);
            }
            image.Save(folder + Path.DirectorySeparatorChar + name, ImageFormat.Jpeg);
        }
        Console.WriteLine("Rendered " + project + ": " + frames + " frames at " + width + " x " + height);
        return 0;
    }
}
