// Part of the SQL Server stand-in (see Program.cs): one client connection: PRELOGIN (no
// encryption), LOGIN7 (the one SQL login, an existing database), then SQL batches, RPC calls of
// sp_executesql and attention signals, until the client disconnects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace SqlServerStub
{
    /// <summary>
    /// The TDS conversation with one client.
    /// </summary>
    internal sealed class TdsSession
    {
        private readonly TcpClient client;
        private readonly int spid;
        private readonly string dataFolder;
        private readonly string login;
        private readonly string password;
        private NetworkStream stream;
        private SqlDatabase database;
        private int packetSize = 4096;

        /// <summary>Creates the session of an accepted connection.</summary>
        public TdsSession(TcpClient client, int spid, string dataFolder, string login, string password)
        {
            this.client = client;
            this.spid = spid;
            this.dataFolder = dataFolder;
            this.login = login;
            this.password = password;
        }

        /// <summary>Serves the connection until it closes.</summary>
        public void Run()
        {
            try
            {
                stream = client.GetStream();
                if (!Login())
                {
                    return;
                }
                byte type;
                for (byte[] message = Read(out type); message != null; message = Read(out type))
                {
                    TdsResponse response = new TdsResponse();
                    if (type == 1)
                    {
                        RequestReader request = new RequestReader(message);
                        request.SkipHeaders();
                        string sql = request.Unicode((message.Length - request.Position) / 2);
                        database.Execute(sql, null, response, false);
                    }
                    else if (type == 3)
                    {
                        Rpc(new RequestReader(message), response);
                    }
                    else if (type == 6)
                    {
                        response.Done(TdsResponse.DoneToken, 0x20, 0, 0);
                    }
                    else
                    {
                        // Message types other than SQL batch, RPC and attention are refused with
                        // an error. SQL Server also accepts others, such as transaction manager
                        // requests.
                        response.Error(50000, 16, "The stand-in does not take TDS messages of type " + type + ".");
                        response.Done(TdsResponse.DoneToken, 2, 0, 0);
                    }
                    response.Send(stream, packetSize, spid);
                }
            }
            catch (IOException)
            {
                // the client went away
            }
            catch (Exception e)
            {
                Console.WriteLine("session {0}: {1}", spid, e);
            }
            finally
            {
                if (database != null)
                {
                    database.Dispose();
                }
                client.Close();
            }
        }

        private bool Login()
        {
            byte type;
            if (Read(out type) == null || type != 0x12)
            {
                return false;
            }
            TdsResponse response = new TdsResponse();
            response.PreLogin();
            response.Send(stream, packetSize, spid);
            byte[] message = Read(out type);
            if (message == null || type != 0x10)
            {
                return false;
            }
            RequestReader request = new RequestReader(message);
            string user = request.LoginField(40, false);
            string name = request.LoginField(68, false);
            // An empty database name means master here, whereas SQL Server uses the login's
            // default database.
            name = name.Length == 0 ? "master" : name;
            bool master = name.Equals("master", StringComparison.OrdinalIgnoreCase);
            string file = master ? null : SqlDatabase.Find(dataFolder, name);
            response = new TdsResponse();
            if (!user.Equals(login, StringComparison.OrdinalIgnoreCase) || request.LoginField(44, true) != password)
            {
                response.Error(18456, 14, "Login failed for user '" + user + "'.");
            }
            else if (!master && file == null)
            {
                response.Error(4060, 11, "Cannot open database \"" + name + "\" requested by the login. The login failed.");
                response.Error(18456, 14, "Login failed for user '" + user + "'.");
            }
            else
            {
                database = new SqlDatabase(dataFolder, file);
                int requested = BitConverter.ToInt32(message, 8);
                response.EnvChange(1, master ? "master" : name, "master");
                response.EnvChangeCollation();
                response.LoginAck();
                response.EnvChange(4, requested.ToString(), packetSize.ToString());
                response.Done(TdsResponse.DoneToken, 0, 0, 0);
                response.Send(stream, packetSize, spid);
                // The requested packet size is taken as sent, whereas SQL Server keeps it between
                // 512 and 32767 bytes.
                packetSize = requested;
                Console.WriteLine("session {0}: {1} logged in to {2}", spid, user, name);
                return true;
            }
            Console.WriteLine("session {0}: login of {1} to {2} failed", spid, user, name);
            response.Done(TdsResponse.DoneToken, 2, 0, 0);
            response.Send(stream, packetSize, spid);
            return false;
        }

        // An RPC request: sp_executesql(@stmt, @params, @p1 ...) runs @stmt with the named parameters.
        private void Rpc(RequestReader request, TdsResponse response)
        {
            request.SkipHeaders();
            int length = request.UInt16();
            string procedure = length == 0xFFFF ? "#" + request.UInt16() : request.Unicode(length);
            // Only procedure id 10, sp_executesql, runs. Every other procedure, by id or by name,
            // gets error 2812 here, though SQL Server runs them.
            procedure = procedure == "#10" ? "sp_executesql" : procedure;
            request.UInt16();
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            bool ok = false;
            try
            {
                while (request.More)
                {
                    string name = request.Unicode(request.Byte());
                    request.Byte();
                    parameters.Add(new KeyValuePair<string, object>(name, request.Value()));
                }
                if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || parameters.Count == 0)
                {
                    throw new SqlError(2812, "Could not find stored procedure '" + procedure + "'.");
                }
                // The second parameter, the @params declaration, is skipped, so parameter types
                // are not checked against it as SQL Server checks them.
                ok = database.Execute((string)parameters[0].Value, parameters.GetRange(Math.Min(2, parameters.Count), Math.Max(0, parameters.Count - 2)), response, true);
            }
            catch (SqlError e)
            {
                response.Error(e.Number, 16, e.Message);
            }
            response.ReturnStatus(ok ? 0 : 1);
            response.Done(TdsResponse.DoneProcToken, ok ? 0 : 2, 0xE0, 0);
        }

        private byte[] Read(out byte type)
        {
            MemoryStream body = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (Fill(header))
            {
                type = header[0];
                byte[] chunk = new byte[((header[2] << 8) | header[3]) - 8];
                if (!Fill(chunk))
                {
                    break;
                }
                body.Write(chunk, 0, chunk.Length);
                if ((header[1] & 1) != 0)
                {
                    return body.ToArray();
                }
            }
            return null;
        }

        private bool Fill(byte[] buffer)
        {
            for (int done = 0; done < buffer.Length;)
            {
                int n = stream.Read(buffer, done, buffer.Length - done);
                if (n <= 0)
                {
                    return false;
                }
                done += n;
            }
            return true;
        }
    }
}
