// "host:port" of the servers; both point at this machine, where stubs/UpdateServer answers.
public class Hosts
{
    public static string updateServer = "localhost:8090";
    public static string backGroundServer = "localhost:8090";
}
