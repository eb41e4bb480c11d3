/*
 * Tests the frame checksum, the order of the message queue with removal by key, and the XML store
 * of per-serial registers and gains. Each store test makes its own temporary folder, named by a
 * new GUID, and deletes it at the end. Two store instances on one folder show that what the first
 * saves, the second reads.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Checksums;
using Drasator;
using Xunit;

public class ChecksumsTests
{
    [Fact]
    public void Checksum_of_a_frame_and_the_queue_in_order()
    {
        // The init and metadata frames Drasator sends end with these checksums.
        Assert.Equal("40", ChecksumCalculator.ComputeChecksum("55 06 00 02 00 00 80 38"));
        Assert.Equal("EF", ChecksumCalculator.ComputeChecksum("55 06 00 12 00 01 FF F9"));

        // Entries are string arrays whose first element serves as the key. The test expects
        // RemoveByKey to drop both StartStreaming entries and leave the rest in the order they
        // were added.
        var queue = new MessageQueue();
        queue.Enqueue(new[] { "init", "55 04 00 38 00 00 C4" });
        queue.Enqueue(new[] { "StartStreaming" });
        queue.Enqueue(new[] { "GetColors" });
        queue.Enqueue(new[] { "StartStreaming" });
        queue.RemoveByKey("StartStreaming");

        Assert.Equal("init", queue.Dequeue()[0]);
        Assert.Equal("GetColors", queue.Dequeue()[0]);
        Assert.Equal(0, queue.Count());
    }

    [Fact]
    public void NanoStore_writes_and_reads_back_registers_and_gains()
    {
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        var nano = new CxColorcatch { SerialNumber = "NANO0042", CpldVersion = "1", ModelName = "NANO" };
        var store = new NanoStore(dir);
        // The fields are set after AddOrUpdateNano and still come back from the file. The test
        // therefore relies on SaveNanos writing the values this object holds when it is called.
        store.AddOrUpdateNano(nano);
        nano.RegisterValue300C = 500;
        nano.RegisterValue3012 = 8;
        nano.RegisterValue3014 = 240;
        nano.RedGain = 1.3;
        nano.GreenGain = 1.1;
        nano.BlueGain = 1.2;
        store.SaveNanos();

        // Only the serial is given. A match must fill in the three registers and three gains from
        // the saved entry, and set HasMatch.
        var again = new CxColorcatch { SerialNumber = "NANO0042" };
        var reread = new NanoStore(dir);
        reread.AddOrUpdateNano(again);

        Assert.True(reread.HasMatch);
        Assert.Equal(new[] { 500, 8, 240 }, new[] { again.RegisterValue300C, again.RegisterValue3012, again.RegisterValue3014 });
        Assert.Equal(new[] { 1.3, 1.1, 1.2 }, new[] { again.RedGain, again.GreenGain, again.BlueGain });
        Directory.Delete(dir, true);
    }

    [Fact]
    public void NanoStore_gives_an_unknown_serial_the_defaults_and_saves_it()
    {
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        var store = new NanoStore(dir);
        store.AddOrUpdateNano(new CxColorcatch { SerialNumber = "A1", CpldVersion = "1", ModelName = "NANO" });
        store.SaveNanos();

        // RegisterValue300C is set to 1 so the test can show that an unknown serial gets the
        // defaults (434, red gain 1.45) in place of what it came with.
        var second = new CxColorcatch { SerialNumber = "B2", CpldVersion = "1", ModelName = "NANO", RegisterValue300C = 1 };
        var other = new NanoStore(dir);
        other.AddOrUpdateNano(second);

        Assert.False(other.HasMatch);
        Assert.Equal(434, second.RegisterValue300C);
        Assert.Equal(1.45, second.RedGain);
        // No SaveNanos follows on the second store, so the test expects AddOrUpdateNano itself to
        // save a new serial after the A1 entry already in the file.
        var serials = XDocument.Load(Path.Combine(dir, "nanos.xml")).Descendants("serial").Select(s => s.Value);
        Assert.Equal(new[] { "A1", "B2" }, serials);
        Directory.Delete(dir, true);
    }
}
