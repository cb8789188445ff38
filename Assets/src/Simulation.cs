using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Code;
using Nano.Client;
using PridaNix.Core.Unity;
using PridaNix.Transport.Streams;
using PridaNix.Transport.Variables;
using UnityEngine;

/// <summary>
/// Owns the connection to a simulation (a server or a trajectory file) and keeps what it sends:
/// every frame in history, the named atom groups, and the client's variables, which go to the
/// scene's VariableVisualiserBases. Sends inputs to the server when they change.
/// </summary>
public class Simulation : MonoBehaviour
{
    /// <summary>
    /// One received frame: atom positions, atom element numbers and bonds.
    /// </summary>
    public class Frame
    {
        public Vector3[] positions;
        public int[] types;
        public BondPair[] bonds;
    }

    /// <summary>
    /// The frames received since the last connect, oldest first.
    /// </summary>
    public class History
    {
        private readonly List<Frame> frames = new List<Frame>();

        public Frame this[int index]
        {
            get { return frames[index]; }
        }

        public int Count
        {
            get { return frames.Count; }
        }

        public int firstFrame
        {
            get { return 0; }
        }

        /// <summary>
        /// Count - 1, so -1 while the history is empty.
        /// </summary>
        public int finalFrame
        {
            get { return frames.Count - 1; }
        }

        public void Add(Frame frame)
        {
            frames.Add(frame);
        }

        public void Clear()
        {
            frames.Clear();
        }
    }

    public History history = new History();

    /// <summary>
    /// True while connected to a server rather than replaying a trajectory file.
    /// </summary>
    public bool Networked;

    /// <summary>
    /// Points that pull atoms, sent to the server as the input fields whenever they change.
    /// </summary>
    public List<Vector3> inputs = new List<Vector3>();

    /// <summary>
    /// Named atom groups (streams 100 and up): name to atom indices.
    /// </summary>
    public Dictionary<string, HashSet<int>> Groups = new Dictionary<string, HashSet<int>>();

    public Client Client;

    private SimboxConnection connection;
    private string temporaryPath;

    private UnitySimboxSyncBuffer_UncompressHalf3ToVector3 positionsBuffer;
    private UnitySimboxSyncBuffer<ushort> typesBuffer;
    private UnitySimboxSyncBuffer<BondPair> bondsBuffer;
    private UnitySimboxSyncBuffer<long> frameBuffer;

    /// <summary>
    /// Frames and variables arrive on network threads; they wait here, under this lock, until
    /// Update takes them on the main thread.
    /// </summary>
    private readonly object pendingLock = new object();
    private readonly List<Frame> pendingFrames = new List<Frame>();
    private readonly List<IVariable> pendingVariables = new List<IVariable>();

    private List<Vector3> sentInputs = new List<Vector3>();

    /// <summary>
    /// Replaces any current connection with one to info, recording what it receives to
    /// recordingPath when that is given.
    /// </summary>
    public void Connect(SimboxConnectionInfo info, string recordingPath = null)
    {
        Disconnect();

        history.Clear();
        Groups.Clear();
        sentInputs.Clear();
        lock (pendingLock)
        {
            pendingFrames.Clear();
            pendingVariables.Clear();
        }

        connection = new SimboxConnection(info, new UnityReporter(), recordingPath);
        Client = (Client)connection.Client;

        positionsBuffer = new UnitySimboxSyncBuffer_UncompressHalf3ToVector3(1);
        typesBuffer = new UnitySimboxSyncBuffer<ushort>(2);
        bondsBuffer = new UnitySimboxSyncBuffer<BondPair>(3);
        frameBuffer = new UnitySimboxSyncBuffer<long>(7);
        positionsBuffer.Attach(Client);
        typesBuffer.Attach(Client);
        bondsBuffer.Attach(Client);
        frameBuffer.Attach(Client);
        frameBuffer.Updated += OnFrameUpdated;

        Client.Variables.Variables.Added += (collection, name, variable) =>
        {
            lock (pendingLock)
            {
                pendingVariables.Add(variable);
            }
        };

        connection.Start();

        Networked = info is NetworkConnectionInfo;
    }

    /// <summary>
    /// Replays a recorded trajectory from a temporary copy of the asset's bytes.
    /// </summary>
    public void PlayFromTextAsset(TextAsset asset)
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, asset.bytes);

        Connect(new TrajactoryFileConnectionInfo(path));

        temporaryPath = path;
    }

    public void Disconnect()
    {
        if (connection != null)
        {
            connection.Dispose();
            connection = null;
            Client = null;
        }

        if (temporaryPath != null)
        {
            File.Delete(temporaryPath);
            temporaryPath = null;
        }

        Networked = false;
    }

    /// <summary>
    /// Raised on the receiving thread once per frame, after the positions of that frame.
    /// </summary>
    private void OnFrameUpdated(IUnitySimboxSyncBuffer<long> buffer)
    {
        var frame = new Frame
        {
            positions = Copy(positionsBuffer),
            types = Copy(typesBuffer).Select(type => (int)type).ToArray(),
            bonds = Copy(bondsBuffer),
        };

        lock (pendingLock)
        {
            pendingFrames.Add(frame);
        }
    }

    private static T[] Copy<T>(IUnitySimboxSyncBuffer<T> buffer)
    {
        if (buffer.Data == null)
        {
            return new T[0];
        }

        return buffer.Data.Take(buffer.Count).ToArray();
    }

    private void Update()
    {
        List<IVariable> variables;
        lock (pendingLock)
        {
            foreach (var frame in pendingFrames)
            {
                history.Add(frame);
            }
            pendingFrames.Clear();

            variables = new List<IVariable>(pendingVariables);
            pendingVariables.Clear();
        }

        if (variables.Count > 0)
        {
            foreach (var visualiser in FindObjectsOfType<VariableVisualiserBase>())
            {
                foreach (var variable in variables)
                {
                    visualiser.Attach(variable);
                }
            }
        }

        if (Client == null)
        {
            return;
        }

        foreach (var reader in Client.IncomingStreams.Readers)
        {
            var group = reader.Stream as IDataStream<ushort>;
            if (reader.ID >= 100 && group != null)
            {
                Groups[reader.Name] = new HashSet<int>(group.Data.Take(group.Count).Select(index => (int)index));
            }
        }

        if (!inputs.SequenceEqual(sentInputs))
        {
            var fields = Client.InputFields;
            int count = Mathf.Min(inputs.Count, fields.MaxCount);
            inputs.CopyTo(0, fields.Data, 0, count);
            fields.Count = count;
            Client.OutgoingStreams.Flush(fields.ID);

            sentInputs = new List<Vector3>(inputs);
        }
    }

    private void OnDestroy()
    {
        Disconnect();
    }

    private void OnApplicationQuit()
    {
        Disconnect();
    }
}
