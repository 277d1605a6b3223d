public class EsxiDatacenter
{
}
