/*
 * Reads comma-separated integers from a serial port on a background thread, one slot of intValues
 * per sensor. Start sizes intValues from numSensors and then calls Run to start the thread, so
 * numSensors must be set before Start. The thread opens the port at 9600 baud, waits for any first
 * byte and writes "10". It then reads and parses bytes until an unhandled error ends it. IsRunning
 * turns true when the read loop begins and false when the thread fails.
 */
using System;
using System.IO.Ports;
using System.Threading;
using UnityEngine;

public class WiringReader
{
    /// <summary>
    /// The port is configured and opened only on the reader thread. It is disposed when that thread
    /// leaves its using block.
    /// </summary>
    public SerialPort port = new SerialPort();
    public string portName = "COM6";
    public int numSensors = 4;
    /// <summary>
    /// The reader thread fills this array. It stays null until Start allocates numSensors slots.
    /// </summary>
    public int[] intValues;
    public int threshold = 10;
    /// <summary>
    /// The read timeout in milliseconds, applied as port.ReadTimeout.
    /// </summary>
    public int timeout = 10;

    private Thread t;
    private bool isRunning = false;

    public bool IsRunning
    {
        get { return isRunning; }
    }


    public void Start()
    {
        intValues = new int[numSensors];
        Run();
    }

    /// <summary>
    /// Each call starts a new thread on the same port object.
    /// </summary>
    public void Run()
    {
        this.t = new Thread(RunThread);
        this.t.Start();
    }

    void Update()
    {
        if (isRunning)
        {
            string vals = "";
            for (int i = 0; i < intValues.Length; i++)
            {
                vals += "values[" + i + "] : " + intValues[i] + " ";
            }
        }
    }

    void RunThread()
    {
        try
        {
            Debug.Log("Starting Thread");

            port.PortName = portName;
            port.BaudRate = 9600;
            // With a 10 ms timeout, ReadByte throws TimeoutException whenever no byte arrives in
            // time. The loops below treat that as a reason to try again.
            port.ReadTimeout = timeout;

            Debug.Log("dtrEnable: " + port.DtrEnable);

            port.DtrEnable = true;

            Debug.Log("Opening port");

            try
            {
                // A failure to open is only logged; the IsOpen check below decides whether to go
                // on.
                port.Open();
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }

            if (!port.IsOpen)
            {
                Debug.Log("failed to open port");
                return;
            }

            try
            {
                Debug.Log("Discarding buffer");
                // Drops any bytes already buffered, then waits for one new byte, sleeping 10 ms
                // after each timeout.
                port.DiscardInBuffer();
                while (true)
                {
                    try
                    {
                        port.ReadByte();
                        break;
                    }
                    catch (TimeoutException)
                    {
                        Thread.Sleep(10);
                    }
                }
                // This is written only after a byte has arrived. Any error in this block is
                // logged, and reading still starts.
                port.Write("10");
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }

            using (port)
            {
                // i is the sensor slot for the next value, and curr holds the characters read
                // since the last comma or newline.
                int i = 0;
                string curr = "";

                isRunning = true;
                while (true)
                {
                    try
                    {
                        char response = (char)port.ReadByte();

                        // Input is comma-separated integers; each comma commits one value and
                        // moves to the next sensor slot, wrapping after numSensors. A newline just
                        // clears the pending text; a '\r' before it is blank space to int.Parse.
                        while (true)
                        {
                            // ReadByte gives -1, read here as '\uffff', once the device is gone.
                            if (response == '\uffff')
                                throw new System.IO.EndOfStreamException("port closed");
                            if (response != ',' && response != '\n')
                            {
                                curr += response;
                            }
                            else
                            {
                                // An empty value, as from two commas in a row, is skipped and does
                                // not advance the slot.
                                if (response == ',' && curr != "")
                                {
                                    // A parse error leaves the inner loop; the catch below drops
                                    // the bad text and moves on to the next slot.
                                    intValues[i] = int.Parse(curr);

                                    // With numSensors 4, the input "5,7,9,11,3," writes 5, 7, 9
                                    // and 11 to slots 0 to 3, then wraps and writes 3 to slot 0.
                                    i = (i + 1) % numSensors;
                                }
                                curr = "";
                            }
                            // This loop only exits through an exception. A timeout lands in the
                            // catch below and keeps curr and i, so a value split across reads
                            // carries on.
                            response = (char)port.ReadByte();
                        }
                    }
                    catch (TimeoutException) { }
                    catch (Exception e) when (e is FormatException || e is OverflowException)
                    {
                        // The bad text is dropped, and its slot keeps its old number.
                        curr = "";
                        i = (i + 1) % numSensors;
                    }

                    Thread.Sleep(10);
                }
            }
        }
        catch (Exception e)
        {
            // A lost port ends the reading here.
            isRunning = false;
            Debug.Log(e);
        }
    }

    /// <summary>
    /// Abort raises an exception in the reader thread, so its using block disposes the port and the
    /// outer catch clears isRunning. Join then waits for the thread to end.
    /// </summary>
    void OnApplicationQuit()
    {
        if (this.t != null)
        {
            this.t.Abort();
            this.t.Join();
            this.t = null;
        }
    }
}
