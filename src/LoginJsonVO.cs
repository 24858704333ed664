/// <summary>
/// Two small value holders. JsonVO pairs a text string with the name of a next command.
/// DynamicCommandVO stores name, noti and type, all set by its only constructor.
/// </summary>
public class JsonVO
{
    public JsonVO() { }

    public JsonVO(string txt, string nextCommand)
    {
        this.txt = txt;
        this.nextCommand = nextCommand;
    }

    public string txt { get; set; }

    public string nextCommand { get; set; }
}

public class DynamicCommandVO
{
    public string name;
    public string noti;
    public string type;

    public DynamicCommandVO(string name, string noti, string type)
    {
        this.name = name;
        this.noti = noti;
        this.type = type;
    }
}
