using System;

namespace Oblatix.ManicTime.Shared.Users;

public class UserNotFoundException() : Exception("User not found.");
