/*
 * Talks to one fixed server over TCP with a length-prefixed exchange. Each call resolves the host,
 * connects on port 30200, sends a 4-byte length followed by the ASCII message, then reads a 4-byte
 * length and exactly that many reply bytes. Transmit decodes the reply as ASCII text and returns
 * "Fail" on handled errors. GetUpdate returns the raw bytes and reports progress through UpdateUI
 * as they arrive; on error it returns a single zero byte and sets download_error. part_count is
 * instance state that GetUpdate resets at its start.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace LorveTix.AppClasses
{
    public class WELNEFENServerConnection
    {
        /// <summary>
        /// Number of progress steps reported so far in the current GetUpdate. It is compared
        /// against multiples of part_amount to decide when to fire the next update.
        /// </summary>
        int part_count = 0;
        /// <summary>
        /// Set true by every failure path of GetUpdate. Nothing in this class sets it back to
        /// false, so it stays true for the instance once any download fails.
        /// </summary>
        public bool download_error = false;

        public string Transmit(string message)
        {
            TcpClient client = null;
            try
            {
                byte[] response; //buffer in which the received memory will be stored.
                // Only the first address returned by DNS is tried.
                System.Net.IPAddress IP = System.Net.Dns.GetHostEntry("activation.vendor.example").AddressList[0];
                client = new TcpClient(IP.ToString(), 30200); //Attempts to connect to the target server at port on IP.
                byte[] messageToSend = System.Text.Encoding.ASCII.GetBytes(message); //Packages the selected string into memory.
                NetworkStream sourceStream = client.GetStream(); //Sets the stream
                byte[] intBytes = new byte[4];
                // BitConverter writes the length in the machine's byte order, so a 5-byte message
                // is prefixed with 05 00 00 00 on little-endian hardware. The server must read the
                // same order.
                intBytes = BitConverter.GetBytes(messageToSend.Length);
                sourceStream.Write(intBytes, 0, intBytes.Length);

                sourceStream.Write(messageToSend, 0, messageToSend.Length); //Send package to endpoint.

                //Start the logging timer here

                DateTime start = System.DateTime.Now;

                //Receive the server's response
                messageToSend = new byte[1024 * 4];

                // ReadLength gives -1 when the stream ends before 4 bytes arrive. A negative
                // length sent by the server fails the same way, while a length of 0 skips the loop
                // and returns an empty string.
                int length = ReadLength(sourceStream);
                if (length < 0)
                {
                    client.Close();
                    return "Fail";
                }

                string returnedResult = null;

                MemoryStream received = new MemoryStream();

                int data, total, bytesLeft;
                total = 0;
                bytesLeft = length;
                // Reads one byte at a time until length bytes have arrived. ReadByte returns -1
                // once the remote side closes, which ends the loop early.
                while (total < length)
                {
                    data = sourceStream.ReadByte();
                    if (data < 0)
                    {
                        break;
                    }
                    received.WriteByte((byte)data);
                    total++;
                }

                // A short count means the connection closed partway through the reply, so the
                // partial data is discarded.
                if (total < length)
                {
                    client.Close();
                    return "Fail";
                }

                response = received.ToArray();

                DateTime end = System.DateTime.Now;
                TimeSpan runTime = end - start;
                string time_msg = string.Empty;
                // ASCII decoding turns any byte above 127 into '?'.
                returnedResult = System.Text.Encoding.ASCII.GetString(response, 0, response.Length);
                client.Close(); //Closes the connection due to lack of further need.

                return returnedResult;
            }
            catch (ArgumentNullException)
            {
                return "Fail";
            }
            catch (SocketException)
            { //Handles socket error.
                return "Fail"; //Ignore error and return unsuccessful result.
            }
            finally
            {
                // Runs on every path, including exceptions, so the socket is always released.
                if (client != null) client.Close();
            }

        }

        /// <summary>
        /// Counts one progress step and asks the main window's progress overlay to update. It runs
        /// on whichever thread is executing GetUpdate.
        /// </summary>
        private void UpdateUI()
        {
            part_count++;
            AppController.main.main_progress_overlay.UpdateBar();
        }

        /// <summary>
        /// Loops because Read may return fewer bytes than requested; for example, 3 bytes and then
        /// 1 still yields a full length. The 4 bytes are decoded in the machine's byte order,
        /// matching how the length is written.
        /// </summary>
        private static int ReadLength(NetworkStream stream)
        {
            byte[] buffer = new byte[4];
            int read = 0;
            while (read < buffer.Length)
            {
                int count = stream.Read(buffer, read, buffer.Length - read);
                if (count <= 0)
                    return -1;
                read += count;
            }
            return BitConverter.ToInt32(buffer, 0);
        }
        

        public byte[] GetUpdate(string message)
        {
            // Restarts the progress count for this download. download_error is not cleared here.
            part_count = 0;
            byte[] To_Return;
            TcpClient client = null;
            try
            {
                int part_amount;
                System.Net.IPAddress IP = System.Net.Dns.GetHostEntry("activation.vendor.example").AddressList[0];
                client = new TcpClient(IP.ToString(), 30200); //Attempts to connect to the target server at port on IP.
                byte[] messageToSend = System.Text.Encoding.ASCII.GetBytes(message); //Packages the selected string into memory.
                NetworkStream sourceStream = client.GetStream(); //Sets the stream
                byte[] intBytes = new byte[4];
                intBytes = BitConverter.GetBytes(messageToSend.Length);
                sourceStream.Write(intBytes, 0, intBytes.Length);

                sourceStream.Write(messageToSend, 0, messageToSend.Length); //Send package to endpoint.

                //Start the logging timer here

                DateTime start = System.DateTime.Now;

                //Receive the server's response
                messageToSend = new byte[1024*4];

                int length = ReadLength(sourceStream);
                if (length < 0)
                {
                    client.Close();
                    To_Return = new byte[1];
                    To_Return[0] = 0;
                    download_error = true;
                    return To_Return;
                }
                // Size of one tenth of the reply, used as the progress step.
                part_amount = length / 10;
                MemoryStream received = new MemoryStream();

                int data, total, bytesLeft;
                total = 0;
                bytesLeft = length;
                while (total < length)
                {
                    data = sourceStream.ReadByte();
                    if (data < 0)
                    {
                        break;
                    }
                    received.WriteByte((byte)data);
                    total++;
                    // With length 100 and part_amount 10, this fires at totals 1, 11, up to 91,
                    // which is ten updates. When length is under 10, part_amount is 0, so it fires
                    // on every byte.
                    if (total > part_count * part_amount)
                    {
                        UpdateUI();
                    }
                }

                // Closed before the completeness check so the socket is released on both the short
                // and the full outcome.
                client.Close(); //Closes the connection due to lack of further need.

                // The single zero byte is the failure result. A genuine one-byte reply of 0 looks
                // the same, so callers tell the two apart by download_error.
                if (total < length)
                {
                    To_Return = new byte[1];
                    To_Return[0] = 0;
                    download_error = true;
                    return To_Return;
                }

                To_Return = received.ToArray();

                return To_Return;
            }
            catch (ArgumentNullException)
            {
                To_Return = new byte[1];
                To_Return[0] = 0;
                download_error = true;
                return To_Return;
            }
            catch (SocketException)
            { //Handles socket error.
                To_Return = new byte[1];
                To_Return[0] = 0;
                download_error = true;
                return To_Return; //Ignore error and return unsuccessful result.

            }
            finally
            {
                if (client != null) client.Close();
            }

        }

    }
}
