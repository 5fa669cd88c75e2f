using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using log4net;
using SvgUtility;

namespace RsvgConverterAdapter
{
  public class RsvgConverterAdapter : AbstractSvgAdapter
  {
    public RsvgConverterAdapter()
    {
    }

    #region implemented abstract members of AbstractSvgAdapter
    /// <summary>
    /// Missing or non-pixel sizes throw FormatException here, unlike WritePng, which reports
    /// failure by returning false.
    /// </summary>
    protected override ImageSize GetImageSize(string sourceFilename)
    {
      XmlReaderSettings xmlSettings = new XmlReaderSettings();
      xmlSettings.XmlResolver = null;
      xmlSettings.DtdProcessing = DtdProcessing.Parse; 
      XmlDocument doc = new XmlDocument();
      // because we want to allow DTD, we cannot use XmlDocument.Load() 
      // a xml resolver like in LoadXml will not be used
        
      using (StringReader sreader = new StringReader(File.ReadAllText(sourceFilename)))
      using (XmlReader reader = XmlReader.Create(sreader, xmlSettings))
      {
        doc.Load(reader);
        // Only the first element named exactly "svg" in document order is used, so a prefixed
        // "svg:svg" root is not found.
        XmlNode node = doc.GetElementsByTagName("svg").Item(0);
        if (node == null)
        {
          Log.Error("Invalid svg file: " + sourceFilename);
          throw new FormatException("Svg header not found.");
        }
        if (node.Attributes == null || node.Attributes["width"] == null || node.Attributes["height"] == null)
        {
          Log.Error("Svg size not defined: " + sourceFilename);
          throw new FormatException("Svg size not defined.");
        }
        int svgWidth = GetSvgDimension(node.Attributes["width"].Value); 
        int svgHeight = GetSvgDimension(node.Attributes["height"].Value);
        // IMPORTANT apply any changes to the file BEFORE conversion to Png - otherwise changes are useless
        doc.Save(sourceFilename);
        return new ImageSize(svgWidth, svgHeight);
      }
    }

    // Determine the dimension from an svg dimension text. Only supports naked pixel values or pixel values marked as "px".
    private int GetSvgDimension(string dimension)
    {
      double pixels;
      // Sizes are parsed with '.' as the decimal separator, whatever the calling thread's culture.
      if (!double.TryParse(dimension, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out pixels)) // try converting the naked value
      {
        if (dimension.EndsWith("px")) // the value is in pixels
        {
          pixels = Convert.ToDouble(dimension.Remove(dimension.Length - 2), CultureInfo.InvariantCulture); // remove "px" at the end
        }
        else
        {
          throw new FormatException( "Svg dimensions not given in pixel unit. Other formats are not suported");
        }
      }
      // Convert.ToInt32 rounds half to even, so "100.5" gives 100 and "101.5" gives 102. Values
      // outside the int range throw OverflowException.
      return Convert.ToInt32(pixels);
    }

    protected override bool WritePng(string sourceFilename, TargetImageInfo targetImageInfo)
    {
      Log.Debug("SvgToPng - saving as: " + targetImageInfo.TargetFilename + " width: " + targetImageInfo.Width + " height: " + targetImageInfo.Height);

      try
      {
        ProcessStartInfo start = new ProcessStartInfo();

        if (Environment.OSVersion.Platform == PlatformID.Unix) // Running on UNIX
        {
          start.FileName = "rsvg-convert";
        }
        else if (Environment.OSVersion.Platform == PlatformID.Win32NT) // Running on Windows
        {
          start.FileName = Path.Combine( "external", "rsvg-convert.exe" );
        }
        start.Arguments = QuoteArgument(sourceFilename) + " -w " + targetImageInfo.Width + " -h " + targetImageInfo.Height + " -o " + QuoteArgument(targetImageInfo.TargetFilename);
        start.RedirectStandardOutput = true;
        start.RedirectStandardError = true;
        start.UseShellExecute = false;
        start.CreateNoWindow = true;
        Log.Debug("SvgToPng - Calling external program: " + start.FileName + " " + start.Arguments);
        Process process = Process.Start(start);
        // Both streams are read while the converter runs, so neither pipe can fill and stall it.
        var error = process.StandardError.ReadToEndAsync();
        string result = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // ExitCode is only valid once the process has exited, so it is read after WaitForExit and
        // before Close releases the process.
        int exitcode = process.ExitCode;
        process.Close();
        if (exitcode != 0)
        {
          Log.Error("SvgToPng - External program terminated with error: " + result + error.Result);
          return false;
        }
        Log.Debug("SvgToPng - External program terminated successfully: " + result);
        return true;
      }
      catch (Exception e)
      {
        // Any exception, including a converter that cannot be started, is logged and turned into
        // false.
        Log.Error("SvgToPng - Execution of external program failed :  " + e.Message);
        Log.Error(e.StackTrace);
        return false;
      }
    }
    #endregion

    // Wrap a command line argument in quotes so that paths with spaces or quotes stay one argument.
    private static string QuoteArgument(string argument)
    {
      // A null argument becomes a quoted empty argument, and a"b becomes "a\"b".
      return "\"" + (argument ?? string.Empty).Replace("\"", "\\\"") + "\"";
    }

    private static readonly ILog Log = 
      LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  }
}
