/*
 * Tests drive the static IKunAPI end to end with command lines of the form ikun.name@@arguments
 * and compare the result text. Variables, custom APIs, objects and the log switch outlive each
 * test in library statics, so each test uses its own names. Serve runs a loopback HTTP server for
 * the network commands, and TempPath gives each file test its own path.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IKunScriptLibrary;
using Xunit;

// The library keeps its state in statics
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// No namespace: ikun.reflection@@IKunAPITests,IKunScriptTests.Join reaches it
public class IKunAPITests
{
    public static string Join(string[] words)
    {
        return string.Join("+", words);
    }

    private static string Run(string line)
    {
        return IKunAPI.RunAPI(line).result;
    }

    private static string TempPath(string name)
    {
        // A fresh GUID in each name keeps tests and reruns from meeting each other's leftovers.
        return Path.Combine(Path.GetTempPath(), "ikun-" + Guid.NewGuid().ToString("N") + "-" + name);
    }

    /// <summary>
    /// Answers a GET with body and a POST with what it was sent
    /// </summary>
    private static HttpListener Serve(string body, out string url)
    {
        // Binding port 0 makes the OS pick a free port, which is released again so HttpListener
        // can claim it.
        TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/";
        tcp.Stop();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                string answer = body;
                if (context.Request.HttpMethod == "POST")
                {
                    // A POST is answered with its own body, so a test can check exactly what was
                    // sent.
                    answer = new StreamReader(context.Request.InputStream).ReadToEnd();
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        });
        return listener;
    }

    [Fact]
    public void StringVariables()
    {
        // Assigning with === returns the stored value, and naming the variable alone reads it
        // back.
        Assert.Equal("Hello", Run("ikun.string@@sx===Hello"));
        Assert.Equal("Hello", Run("ikun.string@@sx"));
        Run("ikun.string@@sy===World");
        // Each &string&name inside a value is replaced by that variable's current text.
        Assert.Equal("Say HelloWorld", Run("ikun.string@@sc===Say &string&sx&string&sy"));
        // The right side runs as a command first, so the stored value is the formatted product
        // 12.00.
        Assert.Equal("12.00", Run("ikun.string@@sn===ikun.operation@@3*4"));
        Assert.Equal("12.00", Run("ikun.string@@sn"));
        Assert.Equal("Names can only be letters", Run("ikun.string@@s1===a"));
        // The command after the pattern runs first, and its result, Hello, is the text the pattern
        // is matched against.
        Assert.Equal("Hello", Run("ikun.regular@@H\\w+ ikun.string@@sx"));
    }

    [Fact]
    public void ListAndRemoveVariables()
    {
        Run("ikun.string@@rmx===gone");
        Assert.Contains("\nrmx === gone", Run("ikun.for_string@@"));
        // A removal reports name===null, and a second removal finds nothing.
        Assert.Equal("rmx===null", Run("ikun.rm_str@@rmx"));
        Assert.Equal("none rmx", Run("ikun.rm_str@@rmx"));
    }

    [Fact]
    public void Arithmetic()
    {
        Assert.Equal("7.00", Run("ikun.operation@@1+2*3"));
        Run("ikun.string@@opx===5");
        Assert.Equal("10.00", Run("ikun.operation@@ikun.string@@opx*2"));
        Assert.Equal("DivNumZero", Run("ikun.operation@@1/0"));
        // Multiplication binds first: 2*3 + 12*3 is 6 + 36, giving 42.00.
        Assert.Equal("42.00", Run("ikun.operation@@2*3+12*3"));
    }

    [Fact]
    public void OperationComputesPower()
    {
        Assert.Equal("8.00", Run("ikun.operation@@2^3"));
        // Power binds tighter than addition: 1 + 2^3 is 1 + 8.
        Assert.Equal("9.00", Run("ikun.operation@@1+2^3"));
    }

    [Fact]
    public void RegularExpression()
    {
        // The pattern ends at the first space, and the rest is the text searched.
        Assert.Equal("123", Run("ikun.regular@@\\d+ abc 123"));
    }

    [Fact]
    public void RunManyLines()
    {
        // Each line's result gets a leading newline and is appended, so two lines give
        // \n2.00\nbbb. The array overload gives the same.
        Assert.Equal("\n2.00\nbbb", Run("ikun.exe_string@@ikun.operation@@1+1\nikun.regular@@b+ abbbc"));
        Assert.Equal("\n2.00\nbbb", IKunAPI.RunAPI(new string[] { "ikun.operation@@1+1", "ikun.regular@@b+ abbbc" }));
    }

    [Fact]
    public void RunScriptFile()
    {
        string path = TempPath("script.txt");
        File.WriteAllLines(path, new string[] { "ikun.string@@docx===Doc", "ikun.operation@@2*2" });
        Assert.Equal("\nDoc\n4.00", Run("ikun.exe_doc@@" + path));
        Assert.Equal("null p", Run("ikun.exe_doc@@" + path + ".none"));
    }

    [Fact]
    public void Files()
    {
        string folder = TempPath("folder");
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, "a.txt");
        Assert.Equal(path, Run("ikun.file_c@@" + path + " hello file"));
        Assert.Equal("hello file", Run("ikun.file_r@@" + path));
        // file_c leaves an existing file untouched, so the first text survives.
        Run("ikun.file_c@@" + path + " other");
        Assert.Equal("hello file", Run("ikun.file_r@@" + path));
        Assert.Contains(path, Run("ikun.file_l@@" + folder));
        // The folder still holds a.txt, yet it is removed entirely.
        Assert.Equal("Delete " + folder, Run("ikun.file_d@@" + folder));
        Assert.False(Directory.Exists(folder));
    }

    [Fact]
    public void FileWriteAppendsAllText()
    {
        string path = TempPath("w.txt");
        Run("ikun.file_w@@" + path + " hello world");
        Assert.Equal("hello world", Run("ikun.file_r@@" + path));
        Run("ikun.file_w@@" + path + " again");
        // file_w appends with no separator between writes.
        Assert.Equal("hello worldagain", Run("ikun.file_r@@" + path));
    }

    [Fact]
    public void AesRoundTrip()
    {
        string cipher = Run("ikun.aes_e@@hello k1");
        Assert.Equal("hello", Run("ikun.aes_d@@" + cipher + " k1"));
        string cipherIv = Run("ikun.aes_e@@hello k1 iv1");
        // An iv changes the derived vector, so the same text and key give a different ciphertext.
        Assert.NotEqual(cipher, cipherIv);
        Assert.Equal("hello", Run("ikun.aes_d@@" + cipherIv + " k1 iv1"));
        Assert.Equal("Insufficient parameter", Run("ikun.aes_e@@hello"));
    }

    [Fact]
    public void LogFile()
    {
        // The first pr_log call turns logging on and returns the log path. The next call turns it
        // off, so the command run between them must be in the file.
        string path = Run("ikun.pr_log@@");
        Run("ikun.regular@@lo\\w+ logged");
        Assert.Equal("No output log file", Run("ikun.pr_log@@"));
        Assert.Contains("ikun.regular@@lo\\w+ logged", File.ReadAllText(path));
    }

    [Fact]
    public void HttpGetAndPost()
    {
        string url;
        using (Serve("{\"a\":1}", out url))
        {
            Assert.Equal("{\"a\":1}", Run("ikun.http_get@@" + url + "data.json"));
            // Everything after the first space is posted as the body, and the echo shows it
            // arrived with its inner space intact.
            Assert.Equal("a=1 b", Run("ikun.http_post@@" + url + " a=1 b"));
        }
    }

    [Fact]
    public void Ping()
    {
        Assert.Contains("127.0.0.1", Run("ikun.ping@@127.0.0.1"));
    }

    [Fact]
    public void LocalInfo()
    {
        Assert.Contains(Environment.ProcessorCount + " cpu thread", Run("ikun.local_info@@"));
    }

    [Fact]
    public void Reflection()
    {
        // The last dot splits off the method name; the words a and b reach Join as one array,
        // giving a+b.
        Assert.Equal("a+b", Run("ikun.reflection@@IKunAPITests,IKunScriptTests.Join a b"));
        Assert.Equal("ab", Run("ikun.reflection@@System.String.Concat a b"));
    }

    [Fact]
    public void ObjectsAsJson()
    {
        IKunAPI.AddIKunObject("jsonObj", new int[] { 1, 2 });
        // An object registered from C# is serialized compactly, while json_to_obj answers with a
        // space after each colon.
        Assert.Equal("[1,2]", Run("ikun.getobj_to_json@@jsonObj"));
        Assert.Contains("\"a\": 1", Run("ikun.json_to_obj@@{\"a\":1}"));
    }

    [Fact]
    public void DefineFunction()
    {
        // The body ends in a space and a call appends its arguments, so ikun.greet@@hello world
        // matches \w+ against hello world and returns hello.
        Assert.Equal("ikun.greet", Run("ikun.def_function@@greet ikun.regular@@\\w+ "));
        Assert.Equal("hello", Run("ikun.greet@@hello world"));
        Assert.Equal("Insufficient parameter", Run("ikun.def_function@@lonely"));
    }

    [Fact]
    public void BackgroundLine()
    {
        string path = TempPath("thread.txt");
        // A leading * runs the line on another thread and answers *thread* at once. The file is
        // then polled for up to 50 × 100 ms, which is five seconds.
        Assert.Equal("*thread*", Run("*ikun.file_c@@" + path));
        for (int i = 0; i < 50 && !File.Exists(path); i++)
        {
            Thread.Sleep(100);
        }
        Assert.True(File.Exists(path));
    }

    [Fact]
    public void CustomAPIAndStrings()
    {
        // A delegate registered as twice becomes callable as ikun.twice.
        Assert.True(IKunAPI.CustomAPI("twice", s => s + s));
        Assert.Equal("abab", Run("ikun.twice@@ab"));
        Assert.True(IKunAPI.AddString("cs", "one"));
        Assert.True(IKunAPI.SetString("cs", "two"));
        Assert.Equal("two", IKunAPI.GetString("cs"));
        Assert.Equal("two", Run("ikun.string@@cs"));
    }

    [Fact]
    public void UpdateCheck()
    {
        string url;
        using (Serve("{\"name\":\"IKun\",\"Version\":\"1.2.0\",\"download\":\"http://127.0.0.1/ikun.zip\"}", out url))
        {
            string answer = new IKunAPI().InspectLatestVersion(url);
            Assert.Contains("1.2.0", answer);
            Assert.Contains("http://127.0.0.1/ikun.zip", answer);
        }
        using (Serve("{\"name\":\"IKun\",\"Version\":\"1.0.0\"}", out url))
        {
            // The 1.0.0 feed gets this fixed answer, while the 1.2.0 feed above had its version
            // and download link echoed back.
            Assert.Equal("No updated version found", new IKunAPI().InspectLatestVersion(url));
        }
    }

    [Fact]
    public void WrongCalls()
    {
        // An unknown name after ikun. gets the none api prefix, and a line without the ikun.name@@
        // shape gets a fixed message.
        Assert.StartsWith("none api, ", Run("ikun.nothing@@x"));
        Assert.Equal("The API was called in an incorrect way", Run("hello"));
    }
}
