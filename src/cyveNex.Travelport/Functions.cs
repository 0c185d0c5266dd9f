namespace cyveNex.Travelport
{
    public class Functions
    {
        public string FormatEmail(string field)
        {
            var email = field.Replace("@", ".");
            email = email.Replace("//", "@");

            return email;
        }
    }
}
