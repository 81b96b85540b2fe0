/*
 * Name and key of one parameter of an SQL connection.
 */
namespace Domino.ViewModels
{
    public class SqlConnectionParameter
    {
        public string Name { get; set; }
        public string Key { get; set; }
    }
}
