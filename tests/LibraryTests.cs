/*
 * Exercises the shared library helpers directly, without a running service: zip creation, the
 * service-unavailable exception, conversion of exceptions to WCF faults, XML round trip of
 * SerializableDictionary, and appending to Log.txt. Each test builds its own input. Only the
 * logging test touches shared state, the Log.txt under the application path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Xml.Serialization;
using BrilaNia.PromocionesPlugin.PromocionesUtils;
using ICSharpCode.SharpZipLib.Zip;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using Xunit;

// The service tests and LogHelper's test write the same Log.txt.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LibraryTests
{
    [Fact]
    public void CreateZipHoldsEachFileUnderItsCleanName()
    {
        // A fresh GUID-named folder keeps runs from seeing each other's files.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        var files = new List<string> { Path.Combine(dir, "a.txt"), Path.Combine(dir, "b.bin") };
        File.WriteAllText(files[0], "uno");
        // A byte above 127 checks that binary content comes back unchanged, not only text.
        File.WriteAllBytes(files[1], new byte[] { 0, 1, 2, 250 });
        string zip = Path.Combine(dir, "out.zip");

        ZipHelper.CreateZip(zip, files);

        using (var archive = new ZipFile(zip))
        {
            // ZipFile.Count is a long, so it is cast before comparing with the int literal.
            Assert.Equal(2, (int)archive.Count);
            foreach (var file in files)
            {
                // Entries are looked up by ZipEntry.CleanName of the full source path, so
                // CreateZip is expected to store that cleaned path as the entry name rather than
                // the bare file name.
                var entry = archive.GetEntry(ZipEntry.CleanName(file));
                var copy = new MemoryStream();
                archive.GetInputStream(entry).CopyTo(copy);
                Assert.Equal(File.ReadAllBytes(file), copy.ToArray());
            }
        }
    }

    [Fact]
    public void ServiceUnavaibleExceptionGivesTheResourceText()
    {
        var inner = new TimeoutException("timeout");
        // The message comes from the resource text, not from the inner exception's "timeout".
        var ex = new ServiceUnavaibleException(inner);
        Assert.Equal("El servicio no está disponible. Intente nuevamente más tarde.", ex.Message);
        Assert.Equal(ExceptionType.ERROR, ex.ExceptionType);
        Assert.Same(inner, ex.InnerException);
    }

    [Fact]
    public void GetFaultAndLogPassesFaultsAndWrapsTheRest()
    {
        var fault = new FaultException("ya normalizada");
        // An exception that is already a FaultException must come back as the same instance, not
        // wrapped again.
        Assert.Same(fault, fault.GetFaultAndLog());

        // Any other exception becomes a FaultException<UnhandledAppExcepcion> whose detail carries
        // both the outer message and the inner exception's message.
        var wrapped = new Exception("fallo", new Exception("causa")).GetFaultAndLog();
        var typed = Assert.IsType<FaultException<UnhandledAppExcepcion>>(wrapped);
        Assert.Equal("fallo", typed.Detail.Message);
        Assert.Equal("causa", typed.Detail.InnerExcepcionMessage);
    }

    [Fact]
    public void SerializableDictionaryRoundTripsThroughXml()
    {
        // Text, number and DateTime values check that each value type survives serialization.
        // Assert.Equal then compares the two dictionaries entry by entry.
        var dictionary = new SerializableDictionary { { "texto", "hola" }, { "numero", 42 }, { "fecha", new DateTime(2020, 5, 1) } };
        var serializer = new XmlSerializer(typeof(SerializableDictionary));
        var writer = new StringWriter();
        serializer.Serialize(writer, dictionary);

        var read = (SerializableDictionary)serializer.Deserialize(new StringReader(writer.ToString()));

        Assert.Equal(dictionary, read);
    }

    [Fact]
    public void LogHelperAppendsToLogTxt()
    {
        string logPath = Util.GetApplicationPath() + "Log.txt";
        string marker = Guid.NewGuid().ToString();

        LogHelper.Log(marker);
        LogHelper.Log(new Exception("error " + marker));

        string[] lines = File.ReadAllLines(logPath);
        // Plain messages are written as a line ending in ": " and the text, without the "ERROR:"
        // prefix that exception lines get.
        Assert.Contains(lines, l => l.EndsWith(": " + marker) && !l.StartsWith("ERROR:"));
        Assert.Contains(lines, l => l.StartsWith("ERROR:") && l.EndsWith("error " + marker));
    }
}
