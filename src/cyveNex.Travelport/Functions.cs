namespace cyveNex.Travelport
{
    public class Functions
    {
        public string FormatEmail(string field)
        {
            string email;

            email = field.Replace("@", ".");
            email = email.Replace("//", "@");

            return email;
        }
    }
}
