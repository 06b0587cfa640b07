namespace ETModel
{
    /// <summary>
    /// A mail for given roles.
    /// </summary>
    public class PersonalBody : MailBody<PersonalBody>
    {
    }
}
