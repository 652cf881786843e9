/*
 * Runs AppServer.exe under mono as a separate process on a free loopback port, then drives a real
 * KFdBanpr against it through xUnit facts. The Servidor class fixture is shared by every fact in
 * KFdBanprTests, and with it the server's one in-memory database. For that reason each fact
 * creates tables under its own names (SQL1, GR, AU, EX). Each fact gets its own client, logged in
 * as "ana". ReconnectsAndLogsInAgain starts and restarts a private Servidor so that killing it
 * leaves the shared one running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KFdBanprBD;
using Xunit;

// Starts the app server stand-in as its own process on a free localhost port.
public class Servidor : IDisposable
{
    public readonly int Puerto;
    Process proceso;

    public Servidor()
    {
        // Port 0 lets the operating system pick a free port. Stopping the listener releases that
        // port so the server process can bind it.
        TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
        libre.Stop();
        Iniciar();
    }

    public void Iniciar()
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe");
        proceso = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Puerto) { RedirectStandardOutput = true, UseShellExecute = false });
        // Blocks until the server prints its listening line, which it writes only after host.Open.
        // Calls made once Iniciar returns therefore find the endpoint open.
        proceso.StandardOutput.ReadLine();
    }

    public void Dispose()
    {
        proceso.Kill();
        // Waiting for exit keeps a following Iniciar on the same Puerto from starting while the
        // old process is still alive.
        proceso.WaitForExit();
    }

    /// <summary>
    /// With ingresar false the client is connected but not logged in, which
    /// FaultBecomesCOMException relies on.
    /// </summary>
    public KFdBanpr Cliente(bool ingresar = true)
    {
        KFdBanpr banpr = new KFdBanpr();
        banpr.Set_Appserver("localhost", Puerto.ToString());
        object dataOut;
        string error;
        if (ingresar)
            Assert.Equal(0, banpr.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        return banpr;
    }
}

/// <summary>
/// xUnit builds one instance per fact, so banpr is fresh for each fact while servidor is not.
/// </summary>
public class KFdBanprTests : IClassFixture<Servidor>
{
    readonly Servidor servidor;
    readonly KFdBanpr banpr;
    /// <summary>
    /// These receive the out and ref arguments of the calls under test.
    /// </summary>
    object dataOut, ownerData, parametros;
    string error;
    int filas;

    public KFdBanprTests(Servidor servidor)
    {
        this.servidor = servidor;
        banpr = servidor.Cliente();
    }

    /// <summary>
    /// EjecutarSQL expects the statement at index 0 and its ? values after it, in order. A result
    /// of -1 means the statement failed.
    /// </summary>
    object[] Sql(string sql, params object[] valores)
    {
        object[] datos = new object[valores.Length + 1];
        datos[0] = sql;
        valores.CopyTo(datos, 1);
        Assert.NotEqual(-1, banpr.EjecutarSQL(datos, out dataOut, out error));
        return (object[])dataOut;
    }

    [Fact]
    public void CastsOutsideAndInsideTheTryBlock()
    {
        KFdBanpr sinServidor = new KFdBanpr();
        // No Set_Appserver or login is needed here because the cast fails first. These two members
        // let InvalidCastException escape as is, while the four in the loop surface it inside a
        // COMException's message.
        Assert.Throws<InvalidCastException>(() => sinServidor.AS_DataRequest("P", 5));
        Assert.Throws<InvalidCastException>(() => sinServidor.Generic(5, out dataOut));
        foreach (Action llamada in new Action[] {
            () => sinServidor.BuscarPathProgramaArreglo(5, "", "", "", out dataOut),
            () => sinServidor.GenerarRMT(5),
            () => sinServidor.AsignaEmpresa(5),
            () => sinServidor.EjecutarSQL(5, out dataOut, out error) })
            Assert.Contains("System.InvalidCastException", Assert.Throws<COMException>(llamada).Message);
    }

    [Fact]
    public void ProgramLogin()
    {
        Assert.Equal(0, banpr.ProgramLogin(new object[] { "luis", "clave" }, out dataOut, out error));
        Assert.Equal("luis", ((object[])dataOut)[0]);
        // An empty user name is refused with result 1 and a message.
        Assert.Equal(1, banpr.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
        Assert.NotEmpty(error);
    }

    [Fact]
    public void EjecutarSQL()
    {
        Sql("CREATE TABLE SQL1 (A, B)");
        // An INSERT reads no rows, so dataOut is an empty array rather than null.
        Assert.Equal(new object[0], Sql("INSERT INTO SQL1 VALUES (?, ?)", 1, "uno"));
        Sql("INSERT INTO SQL1 VALUES (?, ?)", 2, "dos");
        // Each row comes back as its values joined by tabs.
        Assert.Equal(new object[] { "1\tuno", "2\tdos" }, Sql("SELECT * FROM SQL1 ORDER BY A"));
        // A SQLite error gives -1, with the engine's message in error.
        Assert.Equal(-1, banpr.EjecutarSQL(new object[] { "SELECT * FROM NINGUNA" }, out dataOut, out error));
        Assert.Contains("no such table", error);
    }

    [Fact]
    public void AS_GetRecords()
    {
        Sql("CREATE TABLE GR (A, B)");
        Sql("INSERT INTO GR VALUES (1, 'x'), (2, 'y'), (3, 'z')");
        parametros = DBNull.Value;
        // A null CommandText reads the whole GR table, and Count 2 caps the three rows at two.
        Assert.Equal("1\tx\n2\ty", banpr.AS_GetRecords("GR", 2, out filas, 0, null, ref parametros, ref ownerData));
        Assert.Equal(2, filas);
        // After the call, parametros comes back as "" rather than DBNull.
        Assert.Equal("", parametros);
        parametros = 5;
        // Count -1 returns every row. The value 5 binds to the single ?, so A < 5 AND A > 1
        // selects rows 2 and 3.
        Assert.Equal("y\nz", banpr.AS_GetRecords("GR", -1, out filas, 0, "SELECT B FROM GR WHERE A < ? AND A > 1", ref parametros, ref ownerData));
        Assert.Equal("", parametros);
    }

    [Fact]
    public void AS_ApplyUpdates()
    {
        Sql("CREATE TABLE AU (A, B NOT NULL)");
        // Lines of Delta split on '\n' become rows, and '\t' separates their fields. With no
        // errors the result is DBNull and the count 0.
        Assert.Equal(DBNull.Value, banpr.AS_ApplyUpdates("AU", "1\tx\n2\ty", -1, out filas, ref ownerData));
        Assert.Equal(0, filas);
        // "4" supplies one value for two columns, so only that row fails. "3\ty" is still
        // inserted, as the query below shows.
        Assert.NotEqual(DBNull.Value, banpr.AS_ApplyUpdates("AU", "3\ty\n4", -1, out filas, ref ownerData));
        Assert.Equal(1, filas);
        Assert.Equal(new object[] { "1\tx", "2\ty", "3\ty" }, Sql("SELECT * FROM AU"));
    }

    [Fact]
    public void ProviderMembers()
    {
        Sql("CREATE TABLE EX (CODIGO, NOMBRE)");
        parametros = 7;
        banpr.AS_Execute("EX", "INSERT INTO EX VALUES (?, 'siete')", ref parametros, ref ownerData);
        Assert.Contains("EX", ((string)banpr.AS_GetProviderNames()).Split(','));
        Assert.Equal("CODIGO,NOMBRE", banpr.AS_GetParams("EX", ref ownerData));
        // Finds the row whose first field reads "7".
        Assert.Equal("7\tsiete", banpr.AS_RowRequest("EX", 7, 0, ref ownerData));
        Assert.Equal("", banpr.AS_DataRequest("EX", DBNull.Value));
        Assert.Equal("a\t1", banpr.AS_DataRequest("EX", new object[] { "a", 1 }));
    }

    [Fact]
    public void KFdBanprMembers()
    {
        // DBNull is passed on as one empty string, so the answer is 1 with {""}.
        Assert.Equal(1, banpr.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "" }, dataOut);
        Assert.InRange(banpr.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        banpr.ActualizarSalidas("PRG1");
        Assert.Single(Sql("SELECT * FROM SALIDAS WHERE PROGRAMA = ?", "PRG1"));
        banpr.AsignaEmpresa(new object[] { "EMP1" });
        // The user comes from the session's login, "ana" in Cliente.
        Assert.Equal(new object[] { "ana\tEMP1" }, Sql("SELECT * FROM EMPRESAS WHERE EMPRESA = ?", "EMP1"));
        Assert.Equal(2, banpr.GenerarRMT(new object[] { "RMT1", "RMT2" }));
        Assert.Equal(new object[] { "RMT1", "RMT2" }, Sql("SELECT * FROM RMT WHERE VALOR LIKE 'RMT%'"));
        Sql("INSERT INTO PROGRAMAS VALUES (?, ?)", "PRG1", "/kactus/prg1");
        banpr.BuscarPathProgramaArreglo(new object[] { "PRG1", "PRG2" }, "", "", "", out dataOut);
        // A code with no PROGRAMAS row maps to "".
        Assert.Equal(new object[] { "/kactus/prg1", "" }, dataOut);
    }

    [Fact]
    public void FaultBecomesCOMException()
    {
        // The server's fault text, which names ProgramLogin, reaches the caller inside a
        // COMException.
        COMException ex = Assert.Throws<COMException>(() => servidor.Cliente(false).BuscarFechaServidor());
        Assert.Contains("ProgramLogin", ex.Message);
    }

    [Fact]
    public void ReconnectsAndLogsInAgain()
    {
        using (Servidor propio = new Servidor())
        {
            KFdBanpr cliente = propio.Cliente();
            propio.Dispose();
            // A restarted server holds no session, yet AS_GetRecords answers "" from the fresh
            // empty RMT table, so the client reconnected and logged in again.
            propio.Iniciar();
            parametros = DBNull.Value;
            Assert.Equal("", cliente.AS_GetRecords("RMT", -1, out filas, 0, null, ref parametros, ref ownerData));
            propio.Dispose();
            propio.Iniciar();
            // EjecutarSQL instead reports inactivity after a restart. The SELECT that follows
            // returns 0 rows, so the INSERT never ran, and the client still works for the next
            // call.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "INSERT INTO RMT VALUES (1)" }, out dataOut, out error)).Message);
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT * FROM RMT" }, out dataOut, out error));
            propio.Dispose();
            propio.Iniciar();
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("RMT", "1", -1, out filas, ref ownerData)).Message);
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT * FROM RMT" }, out dataOut, out error));
            propio.Dispose();
            propio.Iniciar();
            // AS_GetProviderNames also reports inactivity after a restart.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => cliente.AS_GetProviderNames()).Message);
        }
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        banpr.Dispose();
        // Once disposed, any call fails with a COMException.
        Assert.Throws<COMException>(() => banpr.BuscarFechaServidor());
    }
}
