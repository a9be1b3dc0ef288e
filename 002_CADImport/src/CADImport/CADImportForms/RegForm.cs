namespace CADImport.CADImportForms
{
    /// <summary>
    /// Окно регистрации библиотеки (имя, e-mail, ключ)
    /// </summary>
    public class RegForm : App.Registration.RegistrationForm
    {
    }
}
