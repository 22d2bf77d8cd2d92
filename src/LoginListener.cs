/*
 * Holds the callbacks LoginHelper fires when backend sync starts and when login ends.
 */
using System;

public class LoginListener
{
    public Action loginStart;
    public Action loginComplete;

    public LoginListener(Action loginStart, Action loginComplete)
    {
        this.loginStart = loginStart;
        this.loginComplete = loginComplete;
    }
}
